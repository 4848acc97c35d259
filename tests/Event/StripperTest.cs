using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Event
{
    public class StripperTest
    {
        private static void Element(Receiver r, string name, string space)
        {
            // A null space value means the element has no attributes at all.
            AttributeMap atts = space == null ? EmptyAttributeMap.INSTANCE : SmallAttributeMap.of(new[] {
                new AttributeInfo(new FingerprintedQName("xml", NamespaceUri.XML, "space"), BuiltInAtomicType.UNTYPED_ATOMIC, space, Loc.NONE, 0) });
            r.startElement(new NoNamespaceName(name), Untyped.INSTANCE, atts, NamespaceMap.emptyMap(), Loc.NONE, 0);
        }

        [Fact]
        public void StripsWhitespaceTextUnlessXmlSpacePreserveIsInForce()
        {
            PipelineConfiguration pipe = new Configuration().makePipelineConfiguration();
            EventRecorder rec = new EventRecorder(pipe);
            Receiver s = AllElementsSpaceStrippingRule.INSTANCE.makeStripper(rec);
            s.startDocument(0);
            Element(s, "a", null);
            // Whitespace-only text directly under a is dropped; no xml:space is in force there.
            s.characters(StringView.of(" \n"), Loc.NONE, 0);
            Element(s, "b", "preserve");
            // Inside b, xml:space="preserve" keeps whitespace. c inherits it, so "\t" survives,
            // while d resets it to default and loses its " ".
            s.characters(StringView.of(" "), Loc.NONE, 0);
            Element(s, "c", null);
            s.characters(StringView.of("\t"), Loc.NONE, 0);
            s.endElement();
            Element(s, "d", "default");
            s.characters(StringView.of(" "), Loc.NONE, 0);
            s.endElement();
            s.endElement();
            // " x " is not all whitespace, so it stays even where stripping applies.
            s.characters(StringView.of(" x "), Loc.NONE, 0);
            s.endElement();
            s.endDocument();
            Assert.Equal(new[] { "doc", "<a [] {}", "<b [xml:space=preserve] {}", "text  ", "<c [] {}", "text \t", "</>",
                "<d [xml:space=default] {}", "</>", "</>", "text  x ", "</>", "/doc" }, rec.events);

            // Untyped content is mixed, so the ignorable-whitespace rule keeps it.
            Assert.Equal(Stripper.ALWAYS_PRESERVE, IgnorableSpaceStrippingRule.INSTANCE.isSpacePreserving(new NoNamespaceName("a"), Untyped.INSTANCE));
        }
    }
}
