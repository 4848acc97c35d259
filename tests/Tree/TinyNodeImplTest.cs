using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class TinyNodeImplTest
    {
        /// <summary>
        /// The document shows as "/", and a node with an empty local part shows its string value,
        /// so text t appears as t.
        /// </summary>
        private static string names(SequenceIterator iter)
        {
            List<string> list = new List<string>();
            for (Item item; (item = iter.next()) != null;)
            {
                NodeInfo n = (NodeInfo)item;
                list.Add(n.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT ? "/" : n.getLocalPart().Length == 0 ? n.getStringValue() : n.getLocalPart());
            }
            return string.Join(",", list);
        }

        private static void start(TinyBuilder b, string name, AttributeMap atts = null) =>
            b.startElement(new NoNamespaceName(name), Untyped.INSTANCE, atts ?? EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);

        /// <summary>
        /// Skips i children and returns the next one, or null if there are too few.
        /// </summary>
        private static NodeInfo child(NodeInfo n, int i)
        {
            SequenceIterator kids = n.iterateChildAxis(null);
            for (; i > 0; i--)
            {
                kids.next();
            }
            return (NodeInfo)kids.next();
        }

        [Fact]
        public void AxesFromLeavesAttributesRootsAndSeparateTrees()
        {
            // <a><b x="1"><c/>t</b><d/></a>
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(new Configuration()));
            b.open();
            b.startDocument(0);
            start(b, "a");
            start(b, "b", SmallAttributeMap.of(new List<AttributeInfo> { new AttributeInfo(new NoNamespaceName("x"), null, "1", Loc.NONE, 0) }));
            start(b, "c");
            b.endElement();
            b.characters(StringView.of("t"), Loc.NONE, 0);
            // the parent of a node whose parent is still open
            NodeInfo open = b.getTree().getNode(b.getTree().getNumberOfNodes() - 1);
            Assert.Equal("b", ((NodeInfo)open.getParent()).getLocalPart());
            b.endElement();
            // The xml:id value " k " is whitespace-normalised, so selectID("k") later finds d.
            start(b, "d", SmallAttributeMap.of(new List<AttributeInfo> { new AttributeInfo(new FingerprintedQName("xml", NamespaceUri.XML, "id"), null, " k ", Loc.NONE, 0) }));
            b.endElement();
            b.endElement();
            b.endDocument();
            b.close();

            NodeInfo doc = b.getCurrentRoot();
            NodeInfo a = child(doc, 0), eb = child(a, 0), c = child(eb, 0), t = child(eb, 1), d = child(a, 1);
            NodeInfo x = (NodeInfo)eb.iterateAttributeAxis(null).next();
            // The preceding axis excludes ancestors, and every node before c is an ancestor.
            Assert.Equal("", names(c.iteratePrecedingAxis(null)));
            // Results come in reverse document order, and the ancestor a is left out.
            Assert.Equal("t,c,b", names(d.iteratePrecedingAxis(null)));
            Assert.Equal("t,d", names(c.iterateFollowingAxis(null)));
            Assert.Equal("c", names(t.iteratePrecedingSiblingAxis(null)));
            Assert.Equal("t", names(c.iterateFollowingSiblingAxis(null)));
            Assert.Equal("d", names(eb.iterateFollowingSiblingAxis(null)));
            Assert.Equal("", names(d.iterateFollowingSiblingAxis(null)));
            // The following axis of an attribute includes its element's descendants c and t.
            Assert.Equal("c,t,d", names(x.iterateFollowingAxis(null)));
            // The only nodes before x are its element's ancestors and the element itself, so this
            // is empty.
            Assert.Equal("", names(x.iteratePrecedingAxis(null)));
            Assert.Equal("b,a,/", names(x.iterateAncestorAxis(null)));
            // Attributes have neither children nor siblings.
            Assert.Equal("", names(x.iterateChildAxis(null)) + names(x.iterateFollowingSiblingAxis(null)));
            Assert.Equal("c,b,a,/", names(c.iterateAncestorOrSelfAxis(null)));
            Assert.Equal("a,b,c,d", names(a.iterateDescendantOrSelfAxis(NodePredicateLambda.of(n => n.getNodeKind() == Saxon.Hej.type.Type.ELEMENT))));
            Assert.Equal("", names(t.iterateDescendantAxis(null)) + names(d.iterateChildAxis(null)));
            Assert.Equal("", names(doc.iterateParentAxis(null)) + names(doc.iterateFollowingAxis(null)) + names(doc.iteratePrecedingAxis(null)));
            Assert.Equal("b", names(x.iterateParentAxis(null)));
            Assert.True(((NodeInfo)d.iterateAttributeAxis(null).next()).isId());
            Assert.False(x.isId());
            Assert.Equal(d, doc.getTreeInfo().selectID("k", false));
            // "1" is only an ordinary attribute value, so no ID matches it.
            Assert.Null(doc.getTreeInfo().selectID("1", false));
            Assert.False(t.hasChildNodes());
            Assert.True(eb.hasChildNodes());

            // two elements written with no document node: two separate roots in one tree
            TinyBuilder f = new TinyBuilder(new PipelineConfiguration(new Configuration()));
            f.open();
            start(f, "e1");
            start(f, "k");
            f.endElement();
            f.endElement();
            start(f, "e2");
            f.endElement();
            f.close();
            // With two top-level elements, getRootNode gives the first root e1 and getCurrentRoot
            // gives the last, e2.
            NodeInfo e1 = f.getTree().getRootNode(), k = child(e1, 0), e2 = f.getCurrentRoot();
            Assert.Equal("e2", e2.getLocalPart());
            Assert.Null(e2.getParent());
            Assert.Equal(e2, e2.getRoot());
            Assert.Equal(e1, k.getRoot());
            // No axis crosses from one root's subtree into another's, even within the same tree.
            Assert.Equal("", names(k.iterateFollowingAxis(null)) + names(e1.iterateFollowingSiblingAxis(null)));
            Assert.Equal("", names(e2.iteratePrecedingAxis(null)) + names(e2.iteratePrecedingSiblingAxis(null)));
        }
    }
}
