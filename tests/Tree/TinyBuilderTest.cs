using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Tree
{
    using Type = Saxon.Hej.type.Type;

    public class TinyBuilderTest
    {
        private static readonly NamespaceUri NS = NamespaceUri.of("urn:t");
        private static readonly Configuration config = new Configuration();

        /// <summary>
        /// Drains the iterator until it returns null, casting each item to a node.
        /// </summary>
        private static List<NodeInfo> all(SequenceIterator iter)
        {
            List<NodeInfo> list = new List<NodeInfo>();
            for (Item item; (item = iter.next()) != null;)
            {
                list.Add((NodeInfo)item);
            }
            return list;
        }

        /// <summary>
        /// Text is quoted. A comment has an empty display name, so it shows as an empty entry.
        /// </summary>
        private static string names(SequenceIterator iter) =>
            string.Join(",", all(iter).ConvertAll(n => n.getNodeKind() == Type.TEXT ? "'" + n.getStringValue() + "'" : n.getDisplayName()));

        /// <summary>
        /// Takes alternating name and value strings, so an odd count overruns the array. Only an
        /// attribute named "d" is flagged as defaulted.
        /// </summary>
        private static AttributeMap atts(params string[] nameValues)
        {
            List<AttributeInfo> list = new List<AttributeInfo>();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                list.Add(new AttributeInfo(new NoNamespaceName(nameValues[i]), BuiltInAtomicType.UNTYPED_ATOMIC, nameValues[i + 1], Loc.NONE,
                    nameValues[i] == "d" ? ReceiverOption.DEFAULTED_VALUE : ReceiverOption.NONE));
            }
            return SmallAttributeMap.of(list);
        }

        // <?pi go?><r xmlns="urn:t" a="1" d="x"><p:x xmlns:p="urn:p">one<!--c-->two</p:x><y/>tail</r>
        private static TinyBuilder build()
        {
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(config));
            b.setSystemId("file:///doc.xml");
            b.open();
            b.startDocument(0);
            b.processingInstruction("pi", StringView.of("go"), Loc.NONE, 0);
            NamespaceMap outer = NamespaceMap.of("", NS);
            b.startElement(new FingerprintedQName("", NS, "r"), Untyped.INSTANCE, atts("a", "1", "d", "x"), outer, Loc.NONE, 0);
            b.startElement(new FingerprintedQName("p", NamespaceUri.of("urn:p"), "x"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE,
                outer.put("p", NamespaceUri.of("urn:p")), Loc.NONE, 0);
            b.characters(StringView.of("one"), Loc.NONE, 0);
            b.comment(StringView.of("c"), Loc.NONE, 0);
            // "two" arrives in two calls but is stored as one text node, as the three children of
            // x show.
            b.characters(StringView.of("tw"), Loc.NONE, 0);
            b.characters(StringView.of("o"), Loc.NONE, 0);
            b.endElement();
            b.startElement(new FingerprintedQName("", NS, "y"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, outer, Loc.NONE, 0);
            b.endElement();
            b.characters(StringView.of("tail"), Loc.NONE, 0);
            b.endElement();
            b.endDocument();
            b.close();
            return b;
        }

        [Fact]
        public void BuiltTreeNavigatesAndKeepsNamesValuesAndOrder()
        {
            TinyBuilder b = build();
            NodeInfo doc = b.getCurrentRoot();
            Assert.Equal(Type.DOCUMENT, doc.getNodeKind());
            // The last element completed is the outermost r, because it closes last.
            Assert.Equal("r", ((NodeInfo)b.getLastCompletedElement()).getLocalPart());
            Assert.Equal("pi,r", names(doc.iterateChildAxis(null)));
            NodeInfo r = (NodeInfo)doc.iterateChildAxis(NodePredicateLambda.of(n => n.getNodeKind() == Type.ELEMENT)).next();
            Assert.Equal(NS, r.getNamespaceUri());
            Assert.Equal("onetwotail", r.getStringValue());
            Assert.Equal("onetwotail", doc.getStringValue());
            Assert.Equal("p:x,y,'tail'", names(r.iterateChildAxis(null)));
            // The empty entry between 'one' and 'two' is the comment.
            Assert.Equal("p:x,'one',,'two',y,'tail'", names(r.iterateDescendantAxis(null)));
            Assert.Equal("1", r.getAttributeValue(NamespaceUri.NULL, "a"));
            Assert.Null(r.getAttributeValue(NamespaceUri.NULL, "zz"));
            List<NodeInfo> attributes = all(r.iterateAttributeAxis(null));
            Assert.Equal("a,d", string.Join(",", attributes.ConvertAll(a => a.getDisplayName())));
            Assert.False(((TinyAttributeImpl)attributes[0]).isDefaultedAttribute());
            // The DEFAULTED_VALUE option given when building is kept on the attribute node.
            Assert.True(((TinyAttributeImpl)attributes[1]).isDefaultedAttribute());
            Assert.Equal("x", r.attributes().getValue(NamespaceUri.NULL, "d"));

            NodeInfo x = (NodeInfo)r.iterateChildAxis(null).next();
            Assert.Equal("p", x.getPrefix());
            Assert.Equal("onetwo", x.getStringValue());
            NamespaceBinding[] declared = x.getDeclaredNamespaces(null);
            // Only bindings new relative to the parent are declared, so x declares p but not the
            // default namespace.
            Assert.Equal(new[] { new NamespaceBinding("p", NamespaceUri.of("urn:p")) }, declared);
            Assert.Equal(new[] { new NamespaceBinding("", NS) }, r.getDeclaredNamespaces(null));
            List<NodeInfo> xKids = all(x.iterateChildAxis(null));
            Assert.Equal(3, xKids.Count);
            Assert.Equal("c", xKids[1].getStringValue());
            Assert.Equal(Type.COMMENT, xKids[1].getNodeKind());
            AtomicValue typed = (AtomicValue)xKids[2].atomize().head();
            Assert.Equal(BuiltInAtomicType.UNTYPED_ATOMIC, typed.getItemType());
            Assert.Equal("two", typed.getStringValue());
            Assert.Equal(r, x.getParent());
            Assert.Equal(doc, xKids[2].getRoot());
            Assert.True(x.isSameNodeInfo(r.iterateChildAxis(null).next() as NodeInfo));

            // document order: document, pi, r, r's attributes, then children
            List<NodeInfo> ordered = new List<NodeInfo> { xKids[2], attributes[1], r, doc, attributes[0], x };
            // Attributes sort after their element and before its children.
            ordered.Sort((m, n) => m.compareOrder(n));
            Assert.Equal(new List<NodeInfo> { doc, r, attributes[0], attributes[1], x, xKids[2] }, ordered);
            // The tree built earlier sorts before a tree built later.
            Assert.True(doc.compareOrder(build().getCurrentRoot()) < 0);
            // The system id set on the builder is inherited as the base URI of descendant nodes.
            Assert.Equal("file:///doc.xml", xKids[0].getBaseURI());

            // appending a node copies its subtree; appending an atomic value adds its string as text
            TinyBuilder c = new TinyBuilder(new PipelineConfiguration(config));
            c.open();
            c.startDocument(0);
            // Appending a node copies its whole subtree. Appending an atomic value adds its string
            // as text.
            c.append(r);
            c.append(new StringValue("!"));
            c.endDocument();
            c.close();
            NodeInfo copy = (NodeInfo)c.getCurrentRoot().iterateChildAxis(null).next();
            Assert.Equal("p:x,y,'tail'", names(copy.iterateChildAxis(null)));
            Assert.Equal("a,d", names(copy.iterateAttributeAxis(null)));
            // A copy made through append keeps every in-scope namespace of the original.
            Assert.Equal(x.getAllNamespaces(), ((NodeInfo)copy.iterateChildAxis(null).next()).getAllNamespaces());
            Assert.Equal("onetwotail!", c.getCurrentRoot().getStringValue());

            // without ALL_NAMESPACES a copy keeps only the namespaces its names use
            TinyBuilder d = new TinyBuilder(new PipelineConfiguration(config));
            d.open();
            // Options 0 omit ALL_NAMESPACES.
            x.copy(d, 0, Loc.NONE);
            d.close();
            // Only p is used by x's own name, so the inherited default namespace urn:t is dropped.
            Assert.Equal(NamespaceMap.of("p", NamespaceUri.of("urn:p")), d.getCurrentRoot().getAllNamespaces());
            Assert.Equal("onetwo", d.getCurrentRoot().getStringValue());
        }
    }
}
