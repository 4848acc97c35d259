/*
 * Returns every item of the input except the last, lazily.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>This class implements the fn:trunk function, a function defined in XPath 4.0</summary>
    public class Trunk : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator valueIter = arguments[0].iterate();
            var spy = LookaheadIteratorImpl.makeLookaheadIterator(valueIter);

            return new LazySequence(new ItemMappingIterator(spy, new ItemMapper.Lambda((Item item) => {
                // The lookahead iterator keeps an item only if another item follows it, and
                // returning null drops the final item. An input of one or zero items therefore
                // gives an empty result.
                if (spy.hasNext()) {
                    return item;
                } else {
                    return null;
                }
            })));
        }
    }
}
