using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.str;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Xunit;

namespace Saxon.Tests.Patterns
{
    using Type = Saxon.Hej.type.Type;

    public class NodeTestTest
    {
        private static readonly NamespaceUri A = NamespaceUri.of("urn:a"), B = NamespaceUri.of("urn:b");
        private static readonly Configuration config = new Configuration();

        // <r xmlns="urn:a" xmlns:b="urn:b" a="1" b:a="2"><x/>t<b:x/><!--c--><?p q?><y/></r>
        private static NodeInfo build()
        {
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(config));
            b.open();
            b.startDocument(0);
            NamespaceMap ns = NamespaceMap.of("", A).put("b", B);
            // Both attributes are annotated xs:untypedAtomic; the typed attribute tests below rely
            // on that.
            AttributeMap atts = SmallAttributeMap.of(new List<AttributeInfo> {
                new AttributeInfo(new NoNamespaceName("a"), BuiltInAtomicType.UNTYPED_ATOMIC, "1", Loc.NONE, ReceiverOption.NONE),
                new AttributeInfo(new FingerprintedQName("b", B, "a"), BuiltInAtomicType.UNTYPED_ATOMIC, "2", Loc.NONE, ReceiverOption.NONE) });
            // One namespace map for every element: the default namespace is urn:a and prefix b is
            // urn:b.
            b.startElement(new FingerprintedQName("", A, "r"), Untyped.INSTANCE, atts, ns, Loc.NONE, 0);
            b.startElement(new FingerprintedQName("", A, "x"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, ns, Loc.NONE, 0);
            b.endElement();
            b.characters(StringView.of("t"), Loc.NONE, 0);
            // b:x alone is annotated xs:anyType rather than untyped, so element(*, untyped)
            // selects x and y but not b:x.
            b.startElement(new FingerprintedQName("b", B, "x"), AnyType.INSTANCE, EmptyAttributeMap.INSTANCE, ns, Loc.NONE, 0);
            b.endElement();
            b.comment(StringView.of("c"), Loc.NONE, 0);
            b.processingInstruction("p", StringView.of("q"), Loc.NONE, 0);
            b.startElement(new FingerprintedQName("", A, "y"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, ns, Loc.NONE, 0);
            b.endElement();
            b.endElement();
            b.endDocument();
            b.close();
            return b.getCurrentRoot();
        }

        /// <summary>
        /// The document element r, not the document node.
        /// </summary>
        private static NodeInfo root(NodeInfo doc) => doc.children(NodeKindType.ELEMENT).First();

        private static string select(SequenceIterator iter)
        {
            List<string> names = new List<string>();
            for (Item item; (item = iter.next()) != null;)
            {
                NodeInfo n = (NodeInfo)item;
                // Elements and attributes are listed by display name, other nodes by kind name,
                // e.g. "text" or "comment".
                names.Add(n.getNodeKind() == Type.ELEMENT || n.getNodeKind() == Type.ATTRIBUTE ? n.getDisplayName() : NodeKindType.describe(n.getNodeKind()));
            }
            return string.Join(",", names);
        }

        [Fact]
        public void KindTestsSelectNodesOfTheirKinds()
        {
            NodeInfo doc = build(), r = root(doc);
            Assert.Equal("x,b:x,y", select(r.iterateChildAxis(NodeKindType.ELEMENT)));
            Assert.Equal("text", select(r.iterateChildAxis(NodeKindType.TEXT)));
            Assert.Equal("processing-instruction", select(r.iterateChildAxis(NodeKindType.of(Type.PROCESSING_INSTRUCTION))));
            // Every child kind in document order; attributes are not children, so CHILD_NODE never
            // selects them.
            Assert.Equal("x,text,b:x,comment,processing-instruction,y", select(r.iterateChildAxis(MultipleNodeKindTest.CHILD_NODE)));
            Assert.Equal("a,b:a", select(r.iterateAttributeAxis(NodeKindType.ATTRIBUTE)));
            // A kind test for elements selects nothing on the attribute axis.
            Assert.Equal("", select(r.iterateAttributeAxis(NodeKindType.ELEMENT)));
            Assert.True(NodeKindType.DOCUMENT.matches(doc) && AnyXNodeType.getInstance().matches(doc) && AnyGNode.TEST.test(doc));
            Assert.False(AnyXNodeType.getInstance().matches(Saxon.Hej.value.StringValue.EMPTY_STRING));
            Assert.Equal("(element()|text()|comment()|processing-instruction())", MultipleNodeKindTest.CHILD_NODE.ToString());
            Assert.Equal(UType.ELEMENT, Navigator.getPotentialNodeKinds(NamedXNodeType.make(Type.ELEMENT, A, "x", config)));
            // An arbitrary predicate could accept any kind, so no narrower UType can be inferred.
            Assert.Equal(UType.ANY, Navigator.getPotentialNodeKinds(NodePredicateLambda.of(n => true)));
            // Type.NODE is not a single node kind, so no NodeKindType exists for it.
            Assert.Throws<System.ArgumentException>(() => NodeKindType.of(Type.NODE));
        }

        [Fact]
        public void NameTestsMatchNamespaceAndLocalName()
        {
            NodeInfo r = root(build());
            NamedXNodeType ax = NamedXNodeType.make(Type.ELEMENT, A, "x", config);
            Assert.Equal("x", select(r.iterateChildAxis(ax)));
            Assert.Equal(config.getNamePool().getFingerprint(A, "x"), ax.getRequiredFingerprint(Type.ELEMENT));
            // The fingerprint applies only to the kind the test was made for; any other kind gets
            // -1.
            Assert.Equal(-1, ax.getRequiredFingerprint(Type.ATTRIBUTE));
            Assert.True(ax.isFingerprintSufficient());
            // A local-name test ignores the namespace, so both x and b:x match.
            Assert.Equal("x,b:x", select(r.iterateChildAxis(new NamedXNodeType(Type.ELEMENT, new LocalQNameTest("x"), config))));
            // a test built without a name pool, or with another one, compares names, not fingerprints
            Assert.Equal("b:x", select(r.iterateChildAxis(new PortableNamedXNodeType(Type.ELEMENT, new StructuredQName("", B, "x")))));
            Assert.Equal("y", select(r.iterateChildAxis(NamedXNodeType.make(Type.ELEMENT, A, "y", new Configuration()))));
            // One member is built from a structured name, the other from x's fingerprint; both
            // must match in the same name pool.
            UnionQNameTest xy = new UnionQNameTest(new List<QNameTest> {
                new SpecificQNameTest(new StructuredQName("", A, "y"), config.getNamePool()), new SpecificQNameTest(config.getNamePool(), ax.getRequiredFingerprint()) });
            Assert.Equal("x,y", select(r.iterateChildAxis(new NamedXNodeType(Type.ELEMENT, xy, config))));
            // An empty union matches no name.
            Assert.Equal("", select(r.iterateChildAxis(new NamedXNodeType(Type.ELEMENT, new UnionQNameTest(new List<QNameTest>()), config))));
            // no-namespace attribute a versus b:a; an element test never selects attributes
            Assert.Equal("a", select(r.iterateAttributeAxis(NamedXNodeType.make(Type.ATTRIBUTE, NamespaceUri.NULL, "a", config))));
            Assert.Equal("b:a", select(r.iterateAttributeAxis(NamedXNodeType.make(Type.ATTRIBUTE, B, "a", config))));
            Assert.Equal("", select(r.iterateAttributeAxis(NamedXNodeType.make(Type.ELEMENT, NamespaceUri.NULL, "a", config))));
            // Namespaced names print in Q{uri}local form; a local-name test prints as *:a.
            Assert.Equal("element(Q{urn:a}x)", ax.ToString());
            Assert.Equal("attribute(*:a)", new NamedXNodeType(Type.ATTRIBUTE, new LocalQNameTest("a"), config).ToString());
        }

        [Fact]
        public void TypedAndDocumentTestsCheckAnnotationsAndContent()
        {
            NodeInfo doc = build(), r = root(doc);
            NamedXNodeType untypedAny = new NamedXNodeType(Type.ELEMENT, AnyQNameTest.getInstance(), Untyped.INSTANCE, false, config);
            Assert.Equal("x,y", select(r.iterateChildAxis(untypedAny)));
            Assert.False(untypedAny.isFingerprintSufficient());
            Assert.Equal("element(*, Q{http://www.w3.org/2001/XMLSchema}untyped)", untypedAny.ToString());
            // the attributes are annotated xs:untypedAtomic, which derives from xs:anyAtomicType but not from xs:string
            NamedXNodeType anyAtomic = new NamedXNodeType(Type.ATTRIBUTE, AnyQNameTest.getInstance(), BuiltInAtomicType.ANY_ATOMIC, true, config);
            Assert.Equal("a,b:a", select(r.iterateAttributeAxis(anyAtomic)));
            Assert.Equal("", select(r.iterateAttributeAxis(new NamedXNodeType(Type.ATTRIBUTE, AnyQNameTest.getInstance(), BuiltInAtomicType.STRING, true, config))));

            // A document test matches a document whose element child passes the inner test. r
            // itself is not a document node, so the same test fails on it.
            Assert.True(new DocumentNodeType(NodeKindType.ELEMENT).matches(doc));
            Assert.True(new DocumentNodeType(new PortableNamedXNodeType(Type.ELEMENT, new LocalQNameTest("r"))).matches(doc));
            Assert.False(new DocumentNodeType(new PortableNamedXNodeType(Type.ELEMENT, new LocalQNameTest("x"))).matches(doc));
            Assert.False(new DocumentNodeType(NodeKindType.ELEMENT).matches(r));
        }

        [Fact]
        public void DefaultPriorities()
        {
            QNameTest x = new SpecificQNameTest(new StructuredQName("", A, "x"), null);
            // Kind tests and * score -0.5, *:x scores -0.25, and a full name scores 0.
            Assert.Equal(-0.5, NodeKindType.ELEMENT.getDefaultPriority());
            Assert.Equal(-0.5, new NamedXNodeType(Type.ELEMENT, AnyQNameTest.getInstance(), config).getDefaultPriority());
            Assert.Equal(-0.25, new NamedXNodeType(Type.ELEMENT, new LocalQNameTest("x"), config).getDefaultPriority());
            Assert.Equal(0, new NamedXNodeType(Type.ELEMENT, x, config).getDefaultPriority());
            // The union scores 0, from the named member x rather than the -0.25 of *:y.
            Assert.Equal(0, new NamedXNodeType(Type.ELEMENT, new UnionQNameTest(new List<QNameTest> { x, new LocalQNameTest("y") }), config).getDefaultPriority());
            // A type annotation raises the wildcard test from -0.5 to 0, and the named attribute
            // test to 0.25.
            Assert.Equal(0, new NamedXNodeType(Type.ELEMENT, AnyQNameTest.getInstance(), Untyped.INSTANCE, true, config).getDefaultPriority());
            Assert.Equal(0.25, new NamedXNodeType(Type.ATTRIBUTE, x, BuiltInAtomicType.STRING, true, config).getDefaultPriority());
            Assert.Equal(0, new DocumentNodeType(new NamedXNodeType(Type.ELEMENT, x, config)).getDefaultPriority());
        }

        [Fact]
        public void AtomizedTypesAndMismatchExplanations()
        {
            NodeInfo r = root(build());
            // Text atomizes to untypedAtomic and comments to string. An element with no known
            // annotation may atomize to anything, hence anyAtomicType.
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, NodeKindType.TEXT.getAtomizedItemType());
            Assert.Same(BuiltInAtomicType.STRING, NodeKindType.COMMENT.getAtomizedItemType());
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, NodeKindType.ELEMENT.getAtomizedItemType());
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, MultipleNodeKindTest.CHILD_NODE.getAtomizedItemType());
            // Once the annotation is fixed, the atomized type follows it: untyped gives
            // untypedAtomic, an integer attribute gives integer.
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, new NamedXNodeType(Type.ELEMENT, AnyQNameTest.getInstance(), Untyped.INSTANCE, true, config).getAtomizedItemType());
            Assert.Same(BuiltInAtomicType.INTEGER, new NamedXNodeType(Type.ATTRIBUTE, AnyQNameTest.getInstance(), BuiltInAtomicType.INTEGER, true, config).getAtomizedItemType());

            NodeInfo text = r.children(NodeKindType.TEXT).First();
            Assert.Equal("The supplied node is a text node", NodeKindType.ELEMENT.explainMismatch(text, null).get());
            Assert.Equal("The supplied value is not an XML node", NodeKindType.ELEMENT.explainMismatch(Saxon.Hej.value.StringValue.EMPTY_STRING, null).get());
            // The text node matches CHILD_NODE, so there is nothing to explain.
            Assert.False(MultipleNodeKindTest.CHILD_NODE.explainMismatch(text, null).isPresent());
        }
    }
}
