namespace Saxon.Hej.tree.wrapper
{
    using Saxon.Hej.om;

    /// <summary>Navigation over nodes that step to their first child, next sibling and parent.</summary>
    public static class SteppingNavigator
    {
        /// <summary>The node after the given one in document order, staying within the subtree of the anchor; null at its end.</summary>
        public static SteppingNode getFollowingNode(SteppingNode anchor, SteppingNode node)
        {
            SteppingNode next = node.getFirstChild();
            if (next != null)
            {
                return next;
            }
            for (SteppingNode n = node; n != null && !n.Equals(anchor); n = n.getParent() as SteppingNode)
            {
                next = n.getNextSibling();
                if (next != null)
                {
                    return next;
                }
            }
            return null;
        }

        /// <summary>The descendants of a node (and the node itself, if asked) in document order that satisfy the predicate (all if it is null).</summary>
        public sealed class DescendantAxisIterator : SequenceIterator
        {
            private readonly SteppingNode start;
            private readonly bool includeSelf;
            private readonly NodePredicate predicate;
            private SteppingNode current;
            private bool started;

            public DescendantAxisIterator(SteppingNode start, bool includeSelf, NodePredicate predicate)
            {
                this.start = start;
                this.includeSelf = includeSelf;
                this.predicate = predicate;
            }

            public Item next()
            {
                do
                {
                    if (!started)
                    {
                        started = true;
                        current = includeSelf ? start : getFollowingNode(start, start);
                    }
                    else if (current != null)
                    {
                        current = getFollowingNode(start, current);
                    }
                } while (current != null && predicate != null && !predicate.test(current));
                return current;
            }
        }
    }
}
