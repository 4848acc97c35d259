namespace Saxon.Hej.ma.jnode
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A node of a JSON tree (an XPath 4.0 JNode). It wraps a value held in a map or array: its
    /// selector is the map key or the 1-based array index under which the parent holds it, and its
    /// position is its 1-based place among its siblings. A JNode whose content is a single map or
    /// array has one child per entry or member; any other JNode has no children.
    /// </summary>
    public class JNode : GNode
    {
        private readonly JNode parent;
        private readonly AtomicValue selector;
        private readonly int position;
        private readonly GroundedValue content;
        private List<JNode> children;

        public JNode(JNode parent, AtomicValue selector, int position, GroundedValue content)
        {
            this.parent = parent;
            this.selector = selector;
            this.position = position;
            this.content = content;
        }

        /// <summary>The value the node wraps.</summary>
        public GroundedValue getContent() => content;

        /// <summary>The key or index under which the parent holds the value; null for a root.</summary>
        public AtomicValue getSelector() => selector;

        /// <summary>The 1-based position among the siblings; -1 for a root.</summary>
        public int getPosition() => position;

        public GNode getParent() => parent;

        public RootJNode getRoot() => parent == null ? (RootJNode)this : parent.getRoot();

        public Genre getGenre() => Genre.JNODE;

        /// <summary>A JNode has none of the XML node kinds.</summary>
        public int getNodeKind() => Type.NODE;

        /// <summary>The children, made once and kept, so that navigating twice reaches the same nodes.</summary>
        public IList<JNode> getChildren()
        {
            if (children == null)
            {
                var list = new List<JNode>();
                if (content is MapItem mapItem)
                {
                    foreach (map.KeyValuePair kvp in mapItem.keyValuePairs())
                    {
                        list.Add(new JNode(this, kvp.key, list.Count + 1, kvp.value));
                    }
                }
                else if (content is ArrayItem array)
                {
                    foreach (GroundedValue member in array.members())
                    {
                        list.Add(new JNode(this, Int64Value.makeIntegerValue(list.Count + 1), list.Count + 1, member));
                    }
                }
                children = list;
            }
            return children;
        }

        private IEnumerable<JNode> descendants() => getChildren().SelectMany(c => c.descendants().Prepend(c));

        private static SequenceIterator iterate(IEnumerable<JNode> nodes, NodePredicate predicate) =>
            Navigator.filter(new ListIterator.Of<JNode>(nodes.ToList()), predicate);

        public SequenceIterator iterateChildAxis(NodePredicate predicate) => iterate(getChildren(), predicate);

        public SequenceIterator iterateDescendantAxis(NodePredicate predicate) => iterate(descendants(), predicate);

        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) =>
            iterate(parent == null ? Enumerable.Empty<JNode>() : parent.getChildren().Skip(position), predicate);

        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) =>
            iterate(parent == null ? Enumerable.Empty<JNode>() : parent.getChildren().Take(position - 1).Reverse(), predicate);

        /// <summary>The nodes after this one in document order, other than its descendants.</summary>
        public SequenceIterator iterateFollowingAxis(NodePredicate predicate)
        {
            var all = getRoot().descendants().Prepend(getRoot()).ToList();
            return iterate(all.Skip(all.IndexOf(this) + 1 + descendants().Count()), predicate);
        }

        /// <summary>The nodes before this one in document order, other than its ancestors, in reverse document order.</summary>
        public SequenceIterator iteratePrecedingAxis(NodePredicate predicate)
        {
            var ancestors = new HashSet<JNode>();
            for (JNode a = parent; a != null; a = a.parent)
            {
                ancestors.Add(a);
            }
            var all = getRoot().descendants().Prepend(getRoot()).ToList();
            return iterate(all.Take(all.IndexOf(this)).Where(n => !ancestors.Contains(n)).Reverse(), predicate);
        }

        /// <summary>
        /// Document order: within a tree, an ancestor precedes its descendants and siblings go by position;
        /// trees are ordered by their creation, and all come after XML nodes.
        /// </summary>
        public int compareOrder(GNode other)
        {
            if (!(other is JNode j))
            {
                return +1;
            }
            if (j.getRoot() != getRoot())
            {
                return getRoot().getSequenceNumber().CompareTo(j.getRoot().getSequenceNumber());
            }
            List<int> p1 = path(), p2 = j.path();
            for (int i = 0; i < p1.Count && i < p2.Count; i++)
            {
                if (p1[i] != p2[i])
                {
                    return p1[i].CompareTo(p2[i]);
                }
            }
            return p1.Count.CompareTo(p2.Count);
        }

        private List<int> path()
        {
            var p = new List<int>();
            for (JNode n = this; n.parent != null; n = n.parent)
            {
                p.Insert(0, n.position);
            }
            return p;
        }

        /// <summary>The atomized content.</summary>
        public AtomicSequence atomize()
        {
            var values = new List<AtomicValue>();
            foreach (Item item in content.asIterable())
            {
                values.AddRange(item.atomize());
            }
            return new AtomicArray(values);
        }

        /// <summary>The string values of the atomized content, separated by spaces.</summary>
        public UnicodeString getUnicodeStringValue() => StringView.tidy(string.Join(" ", atomize().Select(v => v.getStringValue())));

        public override string ToString() => "jnode(" + (selector == null ? "" : selector.getStringValue()) + ")";
    }
}
