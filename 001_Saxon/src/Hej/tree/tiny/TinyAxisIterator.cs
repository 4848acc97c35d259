namespace Saxon.Hej.tree.tiny
{
    using System;
    using Saxon.Hej.om;

    /// <summary>
    /// Iterates over the nodes of a tiny tree reached from a start node number by repeatedly
    /// applying a step (which gives -1 at the end), returning those that satisfy a predicate.
    /// </summary>
    internal sealed class TinyAxisIterator : SequenceIterator
    {
        private readonly Func<int, int> step;
        private readonly NodePredicate predicate;
        private readonly Func<int, NodeInfo> make;
        private int current;

        /// <param name="make">makes the node object for a number; by default, the tree node with that number</param>
        internal TinyAxisIterator(TinyTree tree, int start, Func<int, int> step, NodePredicate predicate, Func<int, NodeInfo> make = null)
        {
            this.make = make ?? tree.getNode;
            current = start;
            this.step = step;
            this.predicate = predicate;
        }

        public Item next()
        {
            while (current >= 0)
            {
                NodeInfo node = make(current);
                current = step(current);
                if (predicate == null || predicate.test(node))
                {
                    return node;
                }
            }
            return null;
        }
    }
}
