using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    ///  The <c>MultithreadedContextMappingIterator</c> class applies a supplied function to every item in a sequence.
    ///  It evaluates the results in parallel using <c>Parallel.For</c>
    /// </summary>
    public sealed class MultithreadedContextMappingIterator : SequenceIterator
    {
        private readonly List<Item>[] outputSequence;
        private SequenceIterator stepIterator;
        private int index = 0;

        /**
         * Constructor
         *
         * @param action  the function to be applied to map the sequence contents
         * @param context the XPath dynamic evaluation context
         * @param threads the number of threads to be used
         */

        public MultithreadedContextMappingIterator(
            PullEvaluator action, 
            XPathContextMinor context,
            int threads)
        {
            // Read the supplied sequence to create a list of input items
            List<Item> inputSequence = new();
            // The whole input is read before any mapping starts, so every input item is held in
            // memory at once.
            SequenceIterator input = context.currentIterator;
            Item item;
            while ((item = input.next()) != null)
            {
                inputSequence.Add(item);
            }

            var nItems = inputSequence.Count;
            // There is one slot per input item. Each parallel task writes only its own slot, so no
            // locking is needed. Output keeps input order whichever thread finishes first. With no
            // input items the loop does nothing and next() returns null at once.
            outputSequence = new List<Item>[nItems];

            ParallelOptions parallelOptions = new(){MaxDegreeOfParallelism = threads};
            try
            {
                System.Threading.Tasks.Parallel.For(0, nItems, parallelOptions, i =>
                {
                    // Each invocation of the function (which may use a SingletonClosure)
                    // is using a different context object
                    var newThreadContext = XPathContextMajor.newThreadContext(context);
                    
                    // Each task has its own iterator that supplies the current() item.
                    ManualIterator m2 = new ManualIterator(inputSequence[i], i+1);
                    m2.setLengthFinder(() => inputSequence.Count);
                    newThreadContext.setCurrentIterator(m2);
                    
                    // Call the supplied function to process the item. 
                    var outSequence = action(newThreadContext);
                    List<Item> outputItems = new();
                    Item item1;
                    while ((item1 = outSequence.next()) != null)
                    {
                        outputItems.Add(item1);
                    }

                    outputSequence[i] = outputItems;
                });
            }
            catch (AggregateException e)
            {
                // The first XPathException among the inner exceptions is rethrown unwrapped, so
                // callers see the same error type as single-threaded evaluation. An
                // UncheckedXPathException is unwrapped to its XPathException the same way.
                // Anything else rethrows the AggregateException.
                foreach (Exception ie in e.InnerExceptions)
                {
                    if (ie is XPathException xe)
                    {
                        throw xe;
                    }
                    if (ie is UncheckedXPathException uxe)
                    {
                        throw uxe.getXPathException();
                    }
                }
                throw;
            }
        }

        /*@Nullable*/
        public Item next()
        {
            while (true)
            {
                if (stepIterator != null)
                {
                    var nextItem = stepIterator.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                }

                // The current item's results are exhausted, so move to the next item's list. Empty
                // lists are passed over by looping until one yields an item or the slots run out.
                if (index >= outputSequence.Length)
                {
                    return null;
                }

                var stepSequence = outputSequence[index++];
                stepIterator = new ListIterator.Of<Item>(stepSequence);
            }
        }

        public void close()
        {
            // no action
        }

        public void discharge()
        {
            // no action
        }

    }
    
}
