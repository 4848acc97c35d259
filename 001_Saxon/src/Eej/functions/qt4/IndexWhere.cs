/*
 * Implements index-where: lazily returns the 1-based positions of input items for which the
 * predicate returns true, e.g. input (5, 6, 7) with a predicate testing greater than 5 gives 2, 3.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/*
 *  Implements the function index-where
 */

public class IndexWhere : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var iter = arguments[0].iterate();
        var predicate = (FunctionItem)arguments[1].head();
        SequenceIterator results = new IndexIterator(iter, context, predicate);
        return new LazySequence(results);
    }

    /// <summary>
    /// Pulls from the base iterator until a matching item is found; index counts every item
    /// consumed, matched or not, so it always equals the input position.
    /// </summary>
    private class IndexIterator : SequenceIterator, Saxon.Ejava.io.Closeable {
        private int index = 0;
        private readonly SequenceIterator @base;
        private readonly FunctionItem predicate;
        private readonly XPathContext context;
        private readonly int arity;

        public IndexIterator(SequenceIterator @base, XPathContext context, FunctionItem predicate) {
            this.@base = @base;
            this.context = context;
            this.predicate = predicate;
            this.arity = predicate.getArity();
        }

        public void close() {
            @base.close();
        }

        public Item next() {
            Item oit;
            while ((oit = @base.next()) != null) {
                index++;
                try {
                    Int64Value pos = Int64Value.makeIntegerValue(index);
                    BooleanValue result;
                    // The predicate is called with as many arguments as it declares: none, the
                    // item, or the item and its position; any other arity never matches.
                    switch (arity) {
                        case 0:
                            result = (BooleanValue)dynamicCall(predicate, context, System.Array.Empty<Sequence>()).head();
                            break;
                        case 1:
                            result = (BooleanValue)dynamicCall(predicate, context, new Sequence[] {oit}).head();
                            break;
                        case 2:
                            result = (BooleanValue)dynamicCall(predicate, context, new Sequence[] {oit, pos}).head();
                            break;
                        default:
                            result = BooleanValue.FALSE;
                            break;
                    }
                    // An empty predicate result counts as no match.
                    if (result != null && result.getBooleanValue()) {
                        return pos;
                    }
                }
                catch (XPathException e) {
                    throw new UncheckedXPathException(e);
                }

            }
            return null;
        }
    }
}
