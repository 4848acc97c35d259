using Saxon.Eej.functions.extfn;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class OrphanTest
    {
        private static readonly XPathContext Context = new Controller(Saxon.Tests.Functions.Behind.Config).newXPathContext();

        /// <summary>
        /// Returns the local part of the thrown error code, e.g. "XQDY0044".
        /// </summary>
        private static string Code(System.Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NewAttributeGivesParentlessUntypedAttribute()
        {
            NodeInfo att = new NewAttribute().call(Context, new Sequence[] {
                new QNameValue("", NamespaceUri.of("http://example.com/a"), "x"), new StringValue("v") });
            Assert.Equal(Saxon.Hej.type.Type.ATTRIBUTE, att.getNodeKind());
            // An empty prefix with a non-null namespace gets the generated prefix ns0.
            Assert.Equal("ns0:x", att.getDisplayName());
            Assert.Equal("http://example.com/a", att.getNamespaceUri().ToString());
            Assert.Equal("v", att.getStringValue());
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, att.getSchemaType());
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, ((AtomicValue)att.atomize().head()).getItemType());
            Assert.Null(att.getParent());
            // A parentless node is its own root, so it has no ancestors.
            Assert.Same(att, att.getRoot());
            Assert.Null(att.iterateChildAxis(null).next());
            Assert.Null(att.iterateAncestorAxis(null).next());
            SequenceIterator self = att.iterateSelfAxis(null);
            Assert.Same(att, self.next());
            Assert.Null(self.next());

            NodeInfo text = new NewText().call(Context, new Sequence[] { EmptySequence.INSTANCE });
            Assert.Equal("", text.getStringValue());
            // Two separate orphans never compare equal; a node compared with itself gives 0.
            Assert.NotEqual(0, att.compareOrder(text));
            Assert.Equal(0, att.compareOrder(att));
        }

        [Fact]
        public void ConstructorsRejectReservedAndInvalidNames()
        {
            // A no-namespace attribute named xmlns is rejected with XQDY0044.
            Assert.Equal("XQDY0044", Code(() => new NewAttribute().call(Context, new Sequence[] {
                new QNameValue("", NamespaceUri.NULL, "xmlns"), new StringValue("v") })));
            // The xml prefix bound to any other namespace is rejected with XTDE0835.
            Assert.Equal("XTDE0835", Code(() => new NewAttribute().call(Context, new Sequence[] {
                new QNameValue("xml", NamespaceUri.of("http://example.com/a"), "x"), new StringValue("v") })));
            // A namespace node's prefix must be a name without a colon.
            Assert.Equal("FORG0001", Code(() => new NewNamespace().call(Context, new Sequence[] {
                new StringValue("a:b"), new StringValue("http://example.com/") })));
            // A target matching "xml" in any letter case is rejected with XTDE0890.
            Assert.Equal("XTDE0890", Code(() => new NewProcessingInstruction().call(Context, new Sequence[] {
                new StringValue("XmL"), new StringValue("d") })));

            NodeInfo pi = new NewProcessingInstruction().call(Context, new Sequence[] { new StringValue("t"), new StringValue("a?>b") });
            Assert.Equal("t", pi.getLocalPart());
            // A space is put inside "?>" so the content cannot end the instruction early.
            Assert.Equal("a? >b", pi.getStringValue());
            // A processing instruction is annotated xs:string, unlike the xs:untypedAtomic
            // attribute above.
            Assert.Same(BuiltInAtomicType.STRING, pi.getSchemaType());
        }
    }
}
