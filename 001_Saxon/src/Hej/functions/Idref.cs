namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:idref($values, $node): the attributes and elements of type IDREF or IDREFS, in the document
    /// containing the node (by default the context node), one of whose tokens equals one of the values (each taken
    /// as one ID, whitespace trimmed; values that are not NCNames are ignored).
    /// </summary>
    public class Idref : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo root = Id.getDocument(this, context, arguments);
            HashSet<string> wanted = new HashSet<string>();
            foreach (Item v in arguments[0].materialize().asIterable())
            {
                string id = Whitespace.trim(v.getStringValue());
                if (NameChecker.isValidNCName(id))
                {
                    wanted.Add(id);
                }
            }
            List<NodeInfo> result = new List<NodeInfo>();
            SequenceIterator elements = root.iterateDescendantAxis(type.gnode.NodeKindType.ELEMENT);
            for (NodeInfo e; (e = (NodeInfo)elements.next()) != null;)
            {
                SequenceIterator atts = e.iterateAttributeAxis(null);
                for (NodeInfo a; (a = (NodeInfo)atts.next()) != null;)
                {
                    addIfReferring(a, wanted, result);
                }
                addIfReferring(e, wanted, result);
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        private static void addIfReferring(NodeInfo node, HashSet<string> wanted, List<NodeInfo> result)
        {
            if (node.isIdref() && wanted.Overlaps(Id.tokens(node)))
            {
                result.Add(node);
            }
        }
    }
}
