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
        public static NodeInfo snapshotNode(NodeInfo node, XPathContext context) => snapshot(node, context.getController().makeBuilder());

        /// <summary>As the function does for one item, building the copy with the node's own configuration.</summary>
        public static Sequence snapshotSingle(Item item) => item is NodeInfo node && node.getNodeKind() != Type.NAMESPACE
            ? snapshot(node, new tree.tiny.TinyBuilder(node.getConfiguration().makePipelineConfiguration())) : item;

        private static NodeInfo snapshot(NodeInfo node, Builder builder)
        {
            bool leaf = node.getNodeKind() == Type.ATTRIBUTE;
            NodeInfo target = leaf ? (NodeInfo)node.getParent() : node;
            IList<NodeInfo> ancestors = makeAncestorList(target);
            BuilderMonitor monitor = open(builder.getBuilderMonitor(), ancestors);
            monitor.markNextNode(target.getNodeKind());
            if (leaf)
            {
                monitor.startElement(NameOfNode.makeName(target), target.getSchemaType(), target.attributes(), target.getAllNamespaces(), Loc.NONE, ReceiverOption.NONE);
                monitor.endElement();
            }
            else
            {
                target.copy(monitor, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
            }
            closeAncestors(ancestors, monitor);
            NodeInfo copy = monitor.getMarkedNode();
            if (leaf)
            {
                SequenceIterator atts = copy.iterateAttributeAxis(NodePredicateLambda.of(a => ((NodeInfo)a).getLocalPart() == node.getLocalPart() && ((NodeInfo)a).getNamespaceUri().Equals(node.getNamespaceUri())));
                return (NodeInfo)atts.next();
            }
            return copy;
        }

        /// <summary>The ancestors of the node, outermost first.</summary>
        public static IList<NodeInfo> makeAncestorList(NodeInfo node)
        {
            List<NodeInfo> ancestors = new List<NodeInfo>();
            for (NodeInfo a = node.getParent() as NodeInfo; a != null; a = a.getParent() as NodeInfo)
            {
                ancestors.Insert(0, a);
            }
            return ancestors;
        }

        /// <summary>A monitor of a new tree in which shallow copies of the ancestors (names, attributes and namespaces) are open, ready for the copy of the node.</summary>
        public static BuilderMonitor openAncestors(NodeInfo node, IList<NodeInfo> ancestors, XPathContext context) =>
            open(context.getController().makeBuilder().getBuilderMonitor(), ancestors);

        private static BuilderMonitor open(BuilderMonitor monitor, IList<NodeInfo> ancestors)
        {
            monitor.open();
            foreach (NodeInfo a in ancestors)
            {
                if (a.getNodeKind() == Type.DOCUMENT)
                {
                    monitor.startDocument(ReceiverOption.NONE);
                }
                else
                {
                    monitor.startElement(NameOfNode.makeName(a), a.getSchemaType(), a.attributes(), a.getAllNamespaces(), Loc.NONE, ReceiverOption.NONE);
                }
            }
            return monitor;
        }

        /// <summary>Closes the ancestors opened by <see cref="openAncestors"/>, completing the tree.</summary>
        public static void closeAncestors(IList<NodeInfo> ancestors, BuilderMonitor monitor)
        {
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                if (ancestors[i].getNodeKind() == Type.DOCUMENT)
                {
                    monitor.endDocument();
                }
                else
                {
                    monitor.endElement();
                }
            }
            monitor.close();
        }
    }
}
