using System.Collections.Generic;
using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.functions.extfn
{
    public class GroupStarting : SystemFunction
    {

        /**
         * Calls the extension function, supplying a sequence value as the first argument.
         *
         * @param context   evaluation context
         * @param arguments the actual arguments supplied (length == 2).
         *                  The first argument will always be supplied, and will contain the supplied sequence
         *                  The second will always be supplied but may be a zero-length sequence (interpreted as null),
         *                  containing the function that is to be called at the start of each group
         * @return a sequence of arrays, one for each group of adjacent items in the input (first argument),
         *         where a new group starts at each item for which the function supplied in the second argument is true.
         * @throws XPathException if any error occurs in the function.
         */

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence input = arguments[0];

            // The predicate is called once per item after the first one examined in each call to
            // next.
            FunctionItem f = (FunctionItem)(arguments[1].head());

            return new LazySequence(new GroupStartingFunctionIterator(input.iterate(), f, context));
        }

        /**
         * The iterator returned for the saxon:group-starting function
         */

        private class GroupStartingFunctionIterator : SequenceIterator
        {

            private readonly SequenceIterator baseIterator;
            private readonly FunctionItem function;
            private readonly XPathContext context;
            /// <summary>
            /// Holds the item that started the next group; it was read from the base iterator but
            /// not yet placed in a group.
            /// </summary>
            private Item pending = null;
            private bool finished = false;


            public GroupStartingFunctionIterator(SequenceIterator inIterator, FunctionItem f, XPathContext context)
            {
                baseIterator = inIterator;
                function = f;
                this.context = context;
            }

            public Item next()
            {
                if (finished)
                {
                    return null;
                }

                IList<Item> thisGroup = new List<Item>();
                // The pending item is always the first member of the group now being built.
                if (pending != null)
                {
                    thisGroup.Add(pending);
                }

                try
                {
                    Item it = baseIterator.next();
                    while (it != null)
                    {

                        // The very first input item is tested too; if it is true, the first group
                        // returned is an empty array before the real groups begin.
                        var b = ExpressionTool.effectiveBooleanValue(function.call(context, new Sequence[] { it }).head());
                        if (b)
                        {
                            // new group; return the current one
                            pending = it;
                            // The item that starts the new group is kept back for the next call,
                            // so no input item is lost or read twice.
                            return makeSimpleArray(thisGroup);
                        }
                        else
                        {
                            thisGroup.Add(it);
                            it = baseIterator.next();
                        }
                    }
                }
                catch (Saxon.Hej.trans.XPathException ex)
                {
                    throw new UncheckedXPathException(ex);
                }
                // Reached only when the input is exhausted, so the final group is returned and
                // later calls give null; an empty input yields a single empty array.
                pending = null;
                finished = true;
                return makeSimpleArray(thisGroup);
            }

            private SimpleArrayItem makeSimpleArray(IList<Item> group)
            {
                try
                {
                    return SimpleArrayItem.makeSimpleArrayItem(new ListIterator.Of<Item>(group));
                }
                catch (Saxon.Hej.trans.XPathException ex)
                {
                    // can't happen
                    throw new Saxon.Ejava.lang.AssertionError(ex);
                }
            }

            /**
             * Close the iterator early.
             */

            public void close()
            {
                baseIterator.close();
            }
        }

    }
}
