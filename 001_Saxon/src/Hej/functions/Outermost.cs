namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.value;

    /// <summary>fn:outermost($nodes): the nodes that have no ancestor among the nodes, in document order.</summary>
    public class Outermost : SystemFunction
    {
        public override string getStreamerName() => "Outermost";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // In document order an ancestor precedes all of its descendants.
            SequenceIterator sorted = new DocumentOrderIterator(arguments[0].iterate(), GlobalOrderComparer.getInstance());
            List<NodeInfo> result = new List<NodeInfo>();
            for (NodeInfo next; (next = (NodeInfo)sorted.next()) != null;)
            {
                // Only the last kept node needs checking. A descendant of any kept node lies in
                // that node's contiguous descendant range, and any node kept after that node would
                // also lie in the range and would have been dropped. The test also drops
                // duplicates.
                if (result.Count == 0 || !Navigator.isAncestorOrSelf(result[result.Count - 1], next))
                {
                    result.Add(next);
                }
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
