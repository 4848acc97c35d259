using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class LinkedTreeBuilderTest
    {
        private static readonly PipelineConfiguration Pipe = new PipelineConfiguration(new Configuration());

        /// <summary>
        /// Drains the iterator until next() returns null.
        /// </summary>
        private static List<NodeInfo> All(SequenceIterator iter)
        {
            List<NodeInfo> list = new List<NodeInfo>();
            for (Item i; (i = iter.next()) != null;)
            {
                list.Add((NodeInfo)i);
            }
            return list;
        }

        /// <summary>
        /// Every element gets column 3 and system id file:/in.xml. Only the line varies.
        /// </summary>
        private static void Start(Builder b, string name, int line, AttributeMap atts = null) =>
            b.startElement(new NoNamespaceName(name), Untyped.INSTANCE, atts ?? EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), new Loc("file:/in.xml", line, 3), 0);

        // <r a="1" b="2"><x/>t1<!--c--><?pi d?><y>t2</y></r>
        private static DocumentImpl Build()
        {
            LinkedTreeBuilder b = new LinkedTreeBuilder(Pipe, Durability.LASTING);
            b.setSystemId("file:/doc.xml");
            // Without line numbering, elements report line -1 (see the document-less test below).
            b.setLineNumbering(true);
            b.open();
            b.startDocument(0);
            Start(b, "r", 1, SmallAttributeMap.of(new List<AttributeInfo> {
                new AttributeInfo(new NoNamespaceName("a"), BuiltInAtomicType.UNTYPED_ATOMIC, "1", Loc.NONE, 0),
                new AttributeInfo(new NoNamespaceName("b"), BuiltInAtomicType.UNTYPED_ATOMIC, "2", Loc.NONE, 0) }));
            Start(b, "x", 2);
            b.endElement();
            b.characters(StringView.of("t"), Loc.NONE, 0);
            // Two adjacent character events become the single text node "t1".
            b.characters(StringView.of("1"), Loc.NONE, 0);
            b.comment(StringView.of("c"), Loc.NONE, 0);
            b.processingInstruction("pi", StringView.of("d"), Loc.NONE, 0);
            Start(b, "y", 4);
            b.characters(StringView.of("t2"), Loc.NONE, 0);
            b.endElement();
            b.endElement();
            b.endDocument();
            b.close();
            return (DocumentImpl)b.getCurrentRoot();
        }

        [Fact]
        public void NavigatesAxesInDocumentOrderWithLocations()
        {
            DocumentImpl doc = Build();
            ElementImpl r = doc.getDocumentElement();
            List<NodeInfo> kids = All(r.iterateChildAxis(null));
            // Text and comment nodes have an empty local part. The processing instruction's name
            // is its target.
            Assert.Equal(new[] { "x", "", "", "pi", "y" }, kids.ConvertAll(k => k.getLocalPart()));
            Assert.Equal("t1", kids[1].getStringValue());
            // The string value takes text only, skipping comment and processing-instruction
            // content.
            Assert.Equal("t1t2", ((NodeInfo)r).getStringValue());
            Assert.Same(r, kids[4].getParent());
            Assert.Same(doc, kids[4].getRoot());
            Assert.Same(doc, doc.getRootNode());

            List<NodeInfo> atts = All(r.iterateAttributeAxis(null));
            Assert.Equal("2", r.getAttributeValue(NamespaceUri.NULL, "b"));
            // Attribute nodes from separate iterations compare Equal.
            Assert.Equal(atts[0], All(r.iterateAttributeAxis(null))[0]);
            // Order is: element, then its attributes in order, then its children.
            Assert.True(r.compareOrder(atts[1]) < 0 && atts[1].compareOrder(kids[0]) < 0 && atts[0].compareOrder(atts[1]) < 0);
            // From an attribute, the following axis includes the parent's descendants x and y.
            Assert.Equal(new[] { "x", "y" }, All(atts[0].iterateFollowingAxis(NodeKindType.ELEMENT)).ConvertAll(k => k.getLocalPart()));

            NodeInfo t2 = (NodeInfo)kids[4].iterateChildAxis(null).next();
            List<NodeInfo> preceding = All(t2.iteratePrecedingAxis(null));
            // Preceding is in reverse document order and skips the ancestors y and r.
            Assert.Equal(new NodeInfo[] { kids[3], kids[2], kids[1], kids[0] }, preceding);
            Assert.Equal(new NodeInfo[] { kids[3], kids[4] }, All(kids[2].iterateFollowingSiblingAxis(null)));
            Assert.Equal(new NodeInfo[] { kids[1], kids[0] }, All(kids[2].iteratePrecedingSiblingAxis(null)));
            Assert.Equal(new NodeInfo[] { kids[4], r, doc }, All(t2.iterateAncestorAxis(null)));
            // r, x, t1, the comment, the pi, y and t2.
            Assert.Equal(7, All(doc.iterateDescendantAxis(null)).Count);
            Assert.True(kids[4].compareOrder(kids[0]) > 0 && t2.compareOrder(kids[4]) > 0);

            Assert.Equal(4, kids[4].getLineNumber());
            Assert.Equal(4, t2.getLineNumber());
            Assert.Equal(3, r.getColumnNumber());
            Assert.Equal(-1, doc.getLineNumber());
            // A node's system id comes from its element's location, while the document base URI
            // comes from setSystemId.
            Assert.Equal("file:/in.xml", t2.getSystemId());
            Assert.Equal("file:/doc.xml", doc.getBaseURI());

            DocumentImpl other = Build();
            // A later-built document's nodes sort after this one's, and their string forms differ.
            Assert.True(other.getDocumentElement().compareOrder(kids[0]) > 0);
            Assert.NotEqual(kids[0].ToString(), other.getDocumentElement().getChildAt(0).ToString());
        }

        [Fact]
        public void ElementWithoutDocumentIsItsOwnRoot()
        {
            LinkedTreeBuilder b = new LinkedTreeBuilder(Pipe, Durability.TEMPORARY);
            b.open();
            Start(b, "e", 7);
            b.endElement();
            b.close();
            ElementImpl e = (ElementImpl)b.getCurrentRoot();
            Assert.Null(e.getParent());
            Assert.Same(e, e.getRoot());
            Assert.Same(e, e.getTreeInfo().getRootNode());
            Assert.Equal(-1, e.getLineNumber());
            Assert.Empty(All(e.iterateFollowingSiblingAxis(null)));
        }

        /// <summary>
        /// Records the parent's fingerprint at creation, so the test can check which parent the
        /// factory received.
        /// </summary>
        private sealed class NamedElement : ElementImpl
        {
            public int ParentFingerprint;
        }

        private sealed class Factory : NodeFactory
        {
            public ElementImpl makeElementNode(NodeInfo parent, NodeName nodeName, SchemaType elementType, bool isNilled,
                AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe, Location locationId, int sequenceNumber)
            {
                ElementImpl e = nodeName.getLocalPart() == "y" ? new NamedElement { ParentFingerprint = parent.getFingerprint() } : new ElementImpl();
                e.setNamespaceMap(namespaces);
                e.initialise(nodeName, elementType, attlist, parent, sequenceNumber);
                e.setLocation(locationId.getSystemId(), locationId.getLineNumber() + 100, locationId.getColumnNumber());
                return e;
            }

            /// <summary>
            /// Uppercasing shows text content comes from the factory: "ab" becomes "AB".
            /// </summary>
            public TextImpl makeTextNode(NodeInfo parent, UnicodeString content) => new TextImpl(StringView.of(content.ToString().ToUpperInvariant()));
        }

        [Fact]
        public void NodeFactoryChoosesElementClasses()
        {
            LinkedTreeBuilder b = new LinkedTreeBuilder(Pipe, Durability.LASTING);
            b.setNodeFactory(new Factory());
            b.open();
            b.startDocument(0);
            Start(b, "r", 1);
            Start(b, "y", 2);
            b.characters(StringView.of("ab"), Loc.NONE, 0);
            b.endElement();
            b.endElement();
            b.endDocument();
            ElementImpl r = ((DocumentImpl)b.getCurrentRoot()).getDocumentElement();
            NamedElement y = Assert.IsType<NamedElement>(r.iterateChildAxis(null).next());
            Assert.IsNotType<NamedElement>(r);
            Assert.Equal(r.getFingerprint(), y.ParentFingerprint);
            Assert.Equal(102, y.getLineNumber());
            Assert.Equal("AB", ((NodeInfo)y).getStringValue());
        }
    }
}
