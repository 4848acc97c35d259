using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Evaluate = Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn
{
    public class GenerateSequence : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item seed = arguments[0].head();

            FunctionItem action = (FunctionItem)(arguments[1].head());

            // The counter is shared by every step of one sequence, so the index passed to the
            // action is 1 for the first step, 2 for the second, and so on.
            var counter = new Saxon.Impl.Helpers.AtomicInteger(0);
            Func<Item, Item> stepper = item => {
                try
                {
                    Int64Value indexVal = new Int64Value(counter.incrementAndGet());
                    // Only the first item of the action's result is kept; an empty result gives
                    // null, which ends the sequence at that point.
                    return action.call(context, new Sequence[] { item, indexVal }).head();
                }
                catch (Saxon.Hej.trans.XPathException ex)
                {
                    // The iterator interface cannot throw checked errors, so the error is wrapped
                    // and carried out unchecked.
                    throw new UncheckedXPathException(ex);
                }
            };

            // The sequence is lazy and has no end of its own; only the consumer decides how many
            // items are taken.
            return new LazySequence(new SteppingIterator(seed, stepper));
        }

        public class SteppingIterator : SequenceIterator
        {
            private Item current;
            private readonly Func<Item, Item> stepper;

            /**
             * Create an iterator that starts with the given item and applies the stepper to obtain each next item
             * @param current the initial item in the sequence
             * @param stepper the function applied at each step
             */
            internal SteppingIterator(Item current, Func<Item, Item> stepper) {
                this.current = current;
                this.stepper = stepper;
            }

            /**
             * Place the current item in current and manipulate current by sending to the stepper and returning result to current (for next call to next()).
             * @return the current item
             */
            public Item next() {
                Item result = current;
                // The next item is computed eagerly as soon as the current one is returned, so the
                // action runs one step ahead of consumption; once it gives none, the sequence has ended.
                current = result == null ? null : stepper.Invoke(current);
                return result;
            }

            /**
             * This is always an unbounded sequence, so there is no action needed for this method.
             */
            public virtual void close() { }
        }

    }
}
