/*
 * Computes fn:closure: starting from one node, it repeatedly applies a function to the nodes most
 * recently reached and collects every node reachable in one or more steps. The search runs in
 * rounds, and each round's frontier holds only nodes not seen before. The loop therefore ends once
 * a round yields nothing new, even when the graph has cycles. The collected set is returned in
 * document order.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>This class implements the fn:closure function, a function defined in XPath 4.0</summary>
    public class TransitiveClosure : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            var item = (GNode)arguments[0].head();
            if (item == null)
            {
                return EmptySequence.INSTANCE;
            }

            var function = (FunctionItem)arguments[1].head();
            var oneArgument = new Sequence[1];
            // found never includes the start node unless the function leads back to it. For a→b
            // and b→a starting at a, round one adds b, round two adds a, and round three finds
            // nothing new and stops.
            ISet<GNode> found = new HashSet<GNode>();
            ISet<GNode> firstIteration = new HashSet<GNode>();
            firstIteration.Add(item);
            do
            {
                ISet<GNode> newItems = new HashSet<GNode>();
                foreach (GNode node in firstIteration)
                {
                    oneArgument[0] = node;
                    SequenceIterator iterator = function.call(context, oneArgument).iterate();
                    GNode next;
                    while ((next = (GNode)iterator.next()) != null)
                    {
                        if (found.Contains(next) == false)
                        {
                            newItems.Add(next);
                        }
                    }
                }

                if (newItems.Count == 0)
                {
                    break;
                }

                SetUtils.AddAll(found, newItems);
                firstIteration = newItems;
            } while (true);

            return SequenceExtent.from(new DocumentOrderIterator(new IteratorWrapper(found.GetEnumerator()), new GlobalOrderComparer()));
        }
    }
}
