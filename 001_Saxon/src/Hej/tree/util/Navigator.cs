namespace Saxon.Hej.tree.util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.s9api;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>Static helpers for navigating a tree, for any implementation of NodeInfo.</summary>
    public static class Navigator
    {
        private const int ELEMENT = 1, TEXT = 3, PROCESSING_INSTRUCTION = 7, COMMENT = 8, DOCUMENT = 9;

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
        /// pipeline's copy informee, if there is one, and the location it returns is that of the element's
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
                    Location location = informee == null ? locationId : (Location)informee.notifyElementNode(node);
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
