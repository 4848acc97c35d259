namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// snapshot($input?): copies of the nodes with their ancestors (names, attributes and
    /// namespaces, but not their other children); other items, and namespace nodes (which have no
    /// identity of their own to preserve), unchanged.
    /// </summary>
    public class SnapshotFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator iter = arguments.Length == 0 ? SingletonIterator.makeIterator(context.getContextItem()) : arguments[0].iterate();
            List<Item> result = new List<Item>();
            for (Item item; (item = iter.next()) != null;)
            {
                result.Add(item is NodeInfo node && node.getNodeKind() != Type.NAMESPACE ? snapshotNode(node, context) : item);
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        /// <summary>The copy, in a new tree holding copies of its ancestors, of the node.</summary>
        public static NodeInfo snapshotNode(NodeInfo node, XPathContext context)
        {
            bool leaf = node.getNodeKind() == Type.ATTRIBUTE;
            List<NodeInfo> ancestors = new List<NodeInfo>();
            for (NodeInfo a = leaf ? node : node.getParent() as NodeInfo; a != null; a = a.getParent() as NodeInfo)
            {
                ancestors.Insert(0, a);
            }
            if (leaf)
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
            Builder builder = context.getController().makeBuilder();
            builder.open();
            foreach (NodeInfo a in ancestors)
            {
                if (a.getNodeKind() == Type.DOCUMENT)
                {
                    builder.startDocument(ReceiverOption.NONE);
                }
                else
                {
                    builder.startElement(NameOfNode.makeName(a), a.getSchemaType(), a.attributes(), a.getAllNamespaces(), Loc.NONE, ReceiverOption.NONE);
                }
            }
            if (!leaf)
            {
                node.copy(builder, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
            }
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                if (ancestors[i].getNodeKind() == Type.DOCUMENT)
                {
                    builder.endDocument();
                }
                else
                {
                    builder.endElement();
                }
            }
            builder.close();
            NodeInfo copy = builder.getCurrentRoot();
            for (int depth = ancestors.Count > 0 && ancestors[0].getNodeKind() == Type.DOCUMENT ? 1 : 0; depth < ancestors.Count; depth++)
            {
                copy = first(copy.children());
            }
            if (leaf)
            {
                SequenceIterator atts = copy.iterateAttributeAxis(null);
                for (NodeInfo att; (att = (NodeInfo)atts.next()) != null;)
                {
                    if (att.getLocalPart() == node.getLocalPart() && att.getNamespaceUri().Equals(node.getNamespaceUri()))
                    {
                        return att;
                    }
                }
            }
            return ancestors.Count == 0 ? copy : first(copy.children());
        }

        private static NodeInfo first(IEnumerable<NodeInfo> nodes)
        {
            foreach (NodeInfo n in nodes)
            {
                return n;
            }
            return null;
        }
    }
}
