/*
 * Lazily returns the leading items of the input for which a condition holds, and stops at the
 * first item for which it fails. The condition is the effective boolean value of the optional
 * function argument applied to the item. Without that argument it is the item's atomized value.
 * For example, with the default key, 1, 2, 0, 3 yields 1, 2.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Evaluate = Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn
{
    public class Leading : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            XPathContext localContext = context.newCleanContext();

            FunctionItem key;
            if (arguments.Length == 2) {
                key = (FunctionItem)arguments[1].head();
            } else {
                key = context.getConfiguration().makeSystemFunction("data", 1, 40);
            }

            return SequenceTool.toLazySequence(new LeadingIterator(arguments[0].iterate(), key, localContext));

        }

        private class LeadingIterator : SequenceIterator
        {
            private readonly SequenceIterator @base;
            private readonly FunctionItem function;
            private readonly XPathContext context;
            private bool exhausted;
            /// <summary>
            /// A single argument array is reused for every call of the condition function.
            /// </summary>
            private readonly Sequence[] args = new Sequence[1];

            public LeadingIterator(SequenceIterator @base, FunctionItem function, XPathContext context)
            {
                this.@base = @base;
                this.function = function;
                this.context = context;
            }

            public Item next()
            {
                // Once an item has failed the condition, every later call returns null, even if
                // the base iterator still holds items.
                if (exhausted)
                {
                    return null;
                }
                Item nextItem = @base.next();
                if (nextItem == null)
                {
                    // At the natural end of the input, exhausted is not set, so a further call
                    // asks the base iterator again.
                    return null;
                }
                args[0] = nextItem;
                try
                {
                    // The effective boolean value is taken over the whole result of the call, not
                    // just its first item.
                    if (ExpressionTool.effectiveBooleanValue(
                        SystemFunction.dynamicCall(function, context, args).iterate()))
                    {
                        return nextItem;
                    }
                    exhausted = true;
                    // The base iterator is closed as soon as the condition fails, because no more
                    // of its items will be read.
                    @base.close();
                    return null;
                }
                catch (Saxon.Hej.trans.XPathException e)
                {
                    throw new UncheckedXPathException(e);
                }
            }

            public void close()
            {
                @base.close();
            }
        }


    }
}
