namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.value;

    /// <summary>fn:innermost($nodes): the nodes that have no descendant among the nodes, in document order.</summary>
    public class Innermost : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator sorted = new DocumentOrderIterator(arguments[0].iterate(), GlobalOrderComparer.getInstance());
            List<NodeInfo> result = new List<NodeInfo>();
            NodeInfo pending = null;
            for (NodeInfo next; (next = (NodeInfo)sorted.next()) != null;)
            {
                // In document order, the descendants of a node come straight after it.
                if (pending != null && !Navigator.isAncestorOrSelf(pending, next))
                {
                    result.Add(pending);
                }
                pending = next;
            }
            if (pending != null)
            {
                result.Add(pending);
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
