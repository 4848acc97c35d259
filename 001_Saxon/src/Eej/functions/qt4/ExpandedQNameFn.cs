/*
 * Returns the Q{uri}local form of a QName value as a string, or the empty sequence when the
 * argument is empty.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

public class ExpandedQNameFn : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var qnameValue = (QNameValue)arguments[0].head();
        if (qnameValue == null) {
            return EmptySequence.INSTANCE;
        }
        return new StringValue(qnameValue.getStructuredQName().getEQName());
    }

}
