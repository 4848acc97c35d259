/*
 * Returns the last item of the input sequence, or the empty sequence when the input is empty.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.functions.qt4;

public class FootFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        try {
            return SequenceTool.itemOrEmpty(LastItemExpression.getLast(arguments[0].iterate()));
        } catch (UncheckedXPathException e) {
            throw e.getXPathException();
        }
    }
}
