using System.Collections.Generic;
using System.Xml.Linq;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.type.gnode;
using Saxon.Impl.XDoc;
using Xunit;

namespace Saxon.Tests.Impl
{
    public class XNodeWrapperTest
    {
        /// <summary>
        /// The document node is shown as "/". Text and comment nodes have an empty local name, so
        /// they are shown by their string value. All other nodes use their display name.
        /// </summary>
        private static string names(SequenceIterator iter)
        {
            List<string> list = new List<string>();
            for (Item item; (item = iter.next()) != null;)
            {
                NodeInfo n = (NodeInfo)item;
                list.Add(n.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT ? "/" : n.getLocalPart().Length == 0 ? n.getStringValue() : n.getDisplayName());
            }
            return string.Join(",", list);
        }

        private static NodeInfo first(SequenceIterator iter) => (NodeInfo)iter.next();

        private static NodeInfo wrap(string xml) =>
            new XDocumentTree(XDocument.Parse(xml, LoadOptions.PreserveWhitespace), "file:///x.xml", new Configuration()).getRootNode();

        [Fact]
        public void AxesOverALinqTree()
        {
            NodeInfo doc = wrap("<!--c--><a xmlns:p='u' p:q='1' r='2'><b>x<c/>y</b><d>z</d></a>");
            // The comment before the root element is a child of the document.
            Assert.Equal("c,a", names(doc.iterateChildAxis(null)));
            NodeInfo a = first(doc.iterateChildAxis(NodeKindType.ELEMENT));
            Assert.Equal("p:q,r", names(a.iterateAttributeAxis(null)));
            // Text nodes are interleaved with elements in document order. The element filter drops
            // them.
            Assert.Equal("b,x,c,y,d,z", names(a.iterateDescendantAxis(null)));
            Assert.Equal("b,c,d", names(a.iterateDescendantAxis(NodeKindType.ELEMENT)));
            // The leading comment is not part of the document's string value.
            Assert.Equal("xyz", doc.getStringValue());
            NodeInfo c = first(first(a.iterateChildAxis(null)).iterateChildAxis(NodeKindType.ELEMENT));
            Assert.Equal("c", c.getLocalPart());
            // Ancestors come nearest first and end at the document node.
            Assert.Equal("b,a,/", names(c.iterateAncestorAxis(null)));
            // This includes z, the text inside d, and excludes c's ancestors.
            Assert.Equal("y,d,z", names(c.iterateFollowingAxis(null)));
            // Nearest first: the text x, then the top-level comment "c". The ancestors b and a are
            // excluded.
            Assert.Equal("x,c", names(c.iteratePrecedingAxis(null)));
            Assert.Equal("y", names(c.iterateFollowingSiblingAxis(null)));
            // The root is the same wrapper object that is reached from any descendant.
            Assert.Same(doc, c.getRoot());
            Assert.Equal("u", a.getAllNamespaces().getNamespaceUri("p").ToString());
        }

        [Fact]
        public void AttributesAndDocumentOrder()
        {
            NodeInfo doc = wrap("<a x='1' y='2'><b/><c/></a>");
            NodeInfo a = first(doc.iterateChildAxis(null));
            SequenceIterator atts = a.iterateAttributeAxis(null);
            NodeInfo x = (NodeInfo)atts.next(), y = (NodeInfo)atts.next();
            NodeInfo b = first(a.iterateChildAxis(null));
            NodeInfo c = first(b.iterateFollowingSiblingAxis(null));
            Assert.Equal("2", a.getAttributeValue(NamespaceUri.NULL, "y"));
            Assert.Equal("2", y.getStringValue());
            Assert.Same(a, y.getParent());
            // An attribute's following axis starts with its parent's children.
            Assert.Equal("b,c", names(y.iterateFollowingAxis(null)));
            // Attributes never appear on the preceding axis, so x is not listed, and nothing else
            // comes before y.
            Assert.Equal("", names(y.iteratePrecedingAxis(null)));
            // Attributes have no siblings.
            Assert.Equal("", names(y.iterateFollowingSiblingAxis(null)));
            Assert.True(x.compareOrder(y) < 0 && y.compareOrder(x) > 0);
            // An element precedes its attributes, and the attributes precede its children.
            Assert.True(a.compareOrder(x) < 0 && x.compareOrder(a) > 0);
            Assert.True(y.compareOrder(b) < 0 && b.compareOrder(y) > 0);
            Assert.True(c.compareOrder(y) > 0 && doc.compareOrder(x) < 0);
            SequenceIterator again = a.iterateAttributeAxis(null);
            again.next();
            NodeInfo y2 = (NodeInfo)again.next();
            // A second pass gives an equal wrapper with the same order position and generated id.
            // A different attribute gets a different id.
            Assert.Equal(y, y2);
            Assert.Equal(0, y.compareOrder(y2));
            StringBuilder id1 = new StringBuilder(), id2 = new StringBuilder(), id3 = new StringBuilder();
            y.generateId(id1);
            y2.generateId(id2);
            x.generateId(id3);
            Assert.Equal(id1.ToString(), id2.ToString());
            Assert.NotEqual(id1.ToString(), id3.ToString());
        }
    }
}
