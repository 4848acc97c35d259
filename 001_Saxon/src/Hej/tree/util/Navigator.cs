namespace Saxon.Hej.tree.util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.s9api;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.wrapper;
    using Saxon.Hej.type;
    using Saxon.Impl.DataModel;

    /// <summary>Static helpers for navigating a tree, for any implementation of NodeInfo.</summary>
    public static class Navigator
    {
        private const int ELEMENT = 1, ATTRIBUTE = 2, TEXT = 3, PROCESSING_INSTRUCTION = 7, COMMENT = 8, DOCUMENT = 9, NAMESPACE = 13;

        /// <summary>True if a is d, or an ancestor of d.</summary>
        public static bool isAncestorOrSelf(NodeInfo a, NodeInfo d)
        {
            for (GNode n = d; n != null; n = n.getParent())
            {
                if (a.Equals(n))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if the two nodes have the same name (local part and namespace).</summary>
        public static bool haveSameName(NodeInfo n1, NodeInfo n2)
        {
            if (n1.hasFingerprint() && n2.hasFingerprint())
            {
                return n1.getFingerprint() == n2.getFingerprint();
            }
            return n1.getLocalPart() == n2.getLocalPart() && n1.getNamespaceUri().Equals(n2.getNamespaceUri());
        }

        /// <summary>
        /// The base URI of a node: for an element, its xml:base attribute resolved against the base
        /// URI of its parent, else the parent's base URI; for a document or a parentless node, its
        /// system identifier; for other nodes, the base URI of the parent.
        /// </summary>
        public static string getBaseURI(NodeInfo node)
        {
            NodeInfo parent = node.getParent() as NodeInfo;
            int kind = node.getNodeKind();
            if (kind == DOCUMENT || parent == null)
            {
                string xmlBase = kind == ELEMENT ? node.getAttributeValue(NamespaceUri.XML, "base") : null;
                return xmlBase == null ? node.getSystemId() : resolve(xmlBase, node.getSystemId());
            }
            string parentBase = parent.getBaseURI();
            if (kind == ELEMENT)
            {
                string xmlBase = node.getAttributeValue(NamespaceUri.XML, "base");
                if (xmlBase != null)
                {
                    return resolve(xmlBase, parentBase);
                }
            }
            return parentBase;
        }

        /// <summary>
        /// The position (from 1) of a node among its siblings of the same kind and name, as xsl:number
        /// gives it with no count or from pattern. The context is not needed to find it.
        /// </summary>
        public static int getNumberSimple(NodeInfo node, XPathContext context)
        {
            int kind = node.getNodeKind();
            int number = 1;
            SequenceIterator preceding = node.iteratePrecedingSiblingAxis(null);
            for (Item item; (item = preceding.next()) != null;)
            {
                NodeInfo sibling = (NodeInfo)item;
                if (sibling.getNodeKind() == kind && sibling.getLocalPart() == node.getLocalPart() && sibling.getNamespaceUri().Equals(node.getNamespaceUri()))
                {
                    number++;
                }
            }
            return number;
        }

        /// <summary>The path from the root of the node's tree to the node.</summary>
        public static AbsolutePath getAbsolutePath(NodeInfo node) => AbsolutePath.pathToNode(node);

        /// <summary>The path from the root of the node's tree to the node, as an XPath expression for diagnostics.</summary>
        public static string getPath(NodeInfo node) => AbsolutePath.pathToNode(node).ToString();

        /// <summary>
        /// The nodes before the given one in document order, its ancestors included, nearest first,
        /// that satisfy the predicate (all if it is null).
        /// </summary>
        public static SequenceIterator iteratePrecedingOrAncestorAxis(NodeInfo node, NodePredicate predicate) =>
            filter(new AxisIteratorOverEnumerator<NodeInfo>(precedingOrAncestors(node).GetEnumerator(), n => n), predicate);

        private static IEnumerable<NodeInfo> precedingOrAncestors(NodeInfo node)
        {
            for (NodeInfo n = node; n != null; n = (NodeInfo)n.getParent())
            {
                SequenceIterator siblings = n.iteratePrecedingSiblingAxis(null);
                for (Item sibling; (sibling = siblings.next()) != null;)
                {
                    SequenceIterator subtree = new DescendantIterator((NodeInfo)sibling, true, false);
                    for (Item d; (d = subtree.next()) != null;)
                    {
                        yield return (NodeInfo)d;
                    }
                }
                if (n.getParent() is NodeInfo parent)
                {
                    yield return parent;
                }
            }
        }

        /// <summary>
        /// Document order of two nodes that know their sibling positions: negative, zero or positive as
        /// the first precedes, is, or follows the second. Namespace and attribute nodes come after their
        /// element and before its children. Nodes of different trees are ordered by document number.
        /// </summary>
        public static int compareOrder(SiblingCountingNode first, SiblingCountingNode second)
        {
            if (first.Equals(second))
            {
                return 0;
            }
            int depth1 = depth(first), depth2 = depth(second);
            SiblingCountingNode a = first, b = second;
            while (depth1 > depth2)
            {
                a = (SiblingCountingNode)a.getParent();
                depth1--;
            }
            if (a.Equals(second))
            {
                return +1;
            }
            while (depth2 > depth1)
            {
                b = (SiblingCountingNode)b.getParent();
                depth2--;
            }
            if (b.Equals(first))
            {
                return -1;
            }
            while (true)
            {
                GNode pa = a.getParent(), pb = b.getParent();
                if (pa == null || pb == null)
                {
                    return a.getTreeInfo().getDocumentNumber().CompareTo(b.getTreeInfo().getDocumentNumber());
                }
                if (pa.Equals(pb))
                {
                    int c = childRank(a.getNodeKind()).CompareTo(childRank(b.getNodeKind()));
                    return c != 0 ? c : a.getSiblingPosition().CompareTo(b.getSiblingPosition());
                }
                a = (SiblingCountingNode)pa;
                b = (SiblingCountingNode)pb;
            }
        }

        private static int depth(GNode node)
        {
            int d = 0;
            for (GNode p = node.getParent(); p != null; p = p.getParent())
            {
                d++;
            }
            return d;
        }

        private static int childRank(int kind) => kind == NAMESPACE ? 0 : kind == ATTRIBUTE ? 1 : 2;

        /// <summary>
        /// Appends a key that identifies the node within all trees in use: the document number (if
        /// asked), then the sibling position of each ancestor-or-self below the root, preceded by "."
        /// for children, "A" for attributes and "N" for namespaces.
        /// </summary>
        public static void appendSequentialKey(SiblingCountingNode node, StringBuilder sb, bool addDocNr)
        {
            if (addDocNr)
            {
                sb.append('w');
                sb.append(node.getTreeInfo().getDocumentNumber().ToString());
            }
            if (node.getNodeKind() != DOCUMENT)
            {
                if (node.getParent() is SiblingCountingNode parent)
                {
                    appendSequentialKey(parent, sb, false);
                }
                int kind = node.getNodeKind();
                sb.append(kind == ATTRIBUTE ? 'A' : kind == NAMESPACE ? 'N' : '.');
                sb.append(node.getSiblingPosition().ToString());
            }
        }

        /// <summary>
        /// The descendants of a node, found through its child axis, and the node itself if asked:
        /// in document order if forwards, else in reverse document order.
        /// </summary>
        public sealed class DescendantIterator : SequenceIterator
        {
            private readonly IEnumerator<NodeInfo> nodes;

            public DescendantIterator(NodeInfo start, bool includeSelf, bool forwards)
            {
                IEnumerable<NodeInfo> nodes = subtree(start, includeSelf);
                if (!forwards)
                {
                    List<NodeInfo> list = new List<NodeInfo>(nodes);
                    list.Reverse();
                    nodes = list;
                }
                this.nodes = nodes.GetEnumerator();
            }

            private static IEnumerable<NodeInfo> subtree(NodeInfo node, bool includeSelf)
            {
                if (includeSelf)
                {
                    yield return node;
                }
                SequenceIterator children = node.iterateChildAxis(null);
                for (Item child; (child = children.next()) != null;)
                {
                    foreach (NodeInfo d in subtree((NodeInfo)child, true))
                    {
                        yield return d;
                    }
                }
            }

            public Item next() => nodes.MoveNext() ? nodes.Current : null;
        }

        /// <summary>The items of the iterator that are nodes satisfying the predicate; all of them if it is null.</summary>
        public static SequenceIterator filter(SequenceIterator iter, NodePredicate predicate)
        {
            return predicate == null ? iter : new FilteringIterator(iter, predicate);
        }

        /// <summary>The kinds of node the predicate can accept: those of its node test, or all kinds if it is no node test.</summary>
        public static UType getPotentialNodeKinds(NodePredicate predicate)
        {
            return predicate is NodeTest test ? test.getUType() : UType.ANY;
        }

        /// <summary>The node alone if it exists and satisfies the predicate (or the predicate is null), else nothing.</summary>
        public static SequenceIterator filteredSingleton(GNode node, NodePredicate predicate)
        {
            return node != null && (predicate == null || predicate.test(node)) ? SingletonIterator.makeIterator(node) : EmptyIterator.INSTANCE;
        }

        /// <summary>The node itself, if it satisfies the predicate, followed by the nodes of the iterator.</summary>
        public static SequenceIterator orSelf(GNode self, SequenceIterator iter, NodePredicate predicate)
        {
            return predicate == null || predicate.test(self) ? new PrependIterator(self, iter) : iter;
        }

        private sealed class FilteringIterator : SequenceIterator
        {
            private readonly SequenceIterator @base;
            private readonly NodePredicate predicate;

            public FilteringIterator(SequenceIterator @base, NodePredicate predicate)
            {
                this.@base = @base;
                this.predicate = predicate;
            }

            public Item next()
            {
                Item item;
                while ((item = @base.next()) != null)
                {
                    if (item is GNode node && predicate.test(node))
                    {
                        return item;
                    }
                }
                return null;
            }

            public void close()
            {
                @base.close();
            }
        }

        /// <summary>The children of a node that satisfy a predicate, as an enumerable that can be read more than once.</summary>
        public sealed class ChildrenAsIterable : IEnumerable<NodeInfo>
        {
            private readonly NodeInfo parent;
            private readonly NodePredicate filter;

            public ChildrenAsIterable(NodeInfo parent, NodePredicate filter)
            {
                this.parent = parent;
                this.filter = filter;
            }

            public IEnumerator<NodeInfo> GetEnumerator()
            {
                SequenceIterator iter = parent.iterateChildAxis(filter);
                Item item;
                while ((item = iter.next()) != null)
                {
                    yield return (NodeInfo)item;
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Send a node, with its subtree, to a receiver as events. Each element copied is notified to the
        /// pipeline's copy informee, if there is one, and the location it returns (if any) is that of the element's
        /// start tag. A parentless attribute or namespace node is appended as an item.
        /// </summary>
        public static void copy(NodeInfo node, Receiver @out, int copyOptions, Location locationId)
        {
            switch (node.getNodeKind())
            {
                case DOCUMENT:
                    @out.startDocument(ReceiverOption.NONE);
                    copyChildren(node, @out, copyOptions, locationId);
                    @out.endDocument();
                    break;
                case ELEMENT:
                    bool typed = (copyOptions & CopyOptions.TYPE_ANNOTATIONS) != 0;
                    NodeName name = NameOfNode.makeName(node);
                    List<AttributeInfo> atts = new List<AttributeInfo>();
                    NamespaceMap namespaces = (copyOptions & CopyOptions.ALL_NAMESPACES) != 0 ? node.getAllNamespaces() : bindingOf(NamespaceMap.emptyMap(), name);
                    foreach (AttributeInfo att in node.attributes())
                    {
                        atts.Add(typed ? att : new AttributeInfo(att.getNodeName(), BuiltInAtomicType.UNTYPED_ATOMIC, att.getValue(), att.getLocation(), att.getProperties()));
                        if ((copyOptions & CopyOptions.ALL_NAMESPACES) == 0)
                        {
                            namespaces = bindingOf(namespaces, att.getNodeName());
                        }
                    }
                    CopyInformee informee = @out.getPipelineConfiguration()?.getCopyInformee();
                    Location location = informee == null ? locationId : (Location)informee.notifyElementNode(node) ?? locationId;
                    @out.startElement(name, typed ? node.getSchemaType() : Untyped.INSTANCE, SmallAttributeMap.of(atts), namespaces, location, ReceiverOption.NONE);
                    copyChildren(node, @out, copyOptions, locationId);
                    @out.endElement();
                    break;
                case TEXT:
                    @out.characters(node.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                    break;
                case COMMENT:
                    @out.comment(node.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                    break;
                case PROCESSING_INSTRUCTION:
                    @out.processingInstruction(node.getLocalPart(), node.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                    break;
                default:
                    @out.append(node, locationId, ReceiverOption.NONE);
                    break;
            }
        }

        private static void copyChildren(NodeInfo node, Receiver @out, int copyOptions, Location locationId)
        {
            SequenceIterator children = node.iterateChildAxis(null);
            for (Item child; (child = children.next()) != null;)
            {
                copy((NodeInfo)child, @out, copyOptions, locationId);
            }
        }

        private static NamespaceMap bindingOf(NamespaceMap map, NodeName name) =>
            name.getNamespaceUri().isEmpty() ? map : map.put(name.getPrefix(), name.getNamespaceUri());

        private static string resolve(string relative, string baseUri)
        {
            if (baseUri != null && Uri.TryCreate(baseUri, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, relative, out Uri r))
            {
                return r.AbsoluteUri;
            }
            return relative;
        }
    }
}
