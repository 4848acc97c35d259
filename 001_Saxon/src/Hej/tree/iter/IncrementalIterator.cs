namespace Saxon.Hej.tree.iter
{
    using System;
    using Saxon.Hej.om;

    /// <summary>
    /// Iterates from a start node by repeatedly applying a stepping function (such as "parent" or
    /// "next sibling") until it returns null. The start node itself is not delivered.
    /// </summary>
    public class IncrementalIterator : SequenceIterator
    {
        private GNode current;
        private readonly Func<GNode, GNode> stepper;

        public IncrementalIterator(GNode start, Func<GNode, GNode> stepper)
        {
            current = start;
            this.stepper = stepper;
        }

        public Item next()
        {
            if (current != null)
            {
                current = stepper(current);
            }
            return current;
        }
    }
}
