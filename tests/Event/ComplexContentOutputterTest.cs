using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Event
{
    public class ComplexContentOutputterTest
    {
        private static readonly NamespaceUri A = NamespaceUri.of("http://a");
        private static readonly NamespaceUri B = NamespaceUri.of("http://b");

        [Fact]
        public void ConstructionErrorsTakeTheHostLanguageCodes()
        {
            ComplexContentOutputter cco = new ComplexContentOutputter(new EventRecorder(new Configuration().makePipelineConfiguration()));
            // Under XQuery the same construction errors carry XQuery codes.
            cco.setHostLanguage(Saxon.Api.HostLanguage.XQUERY);
            cco.open();
            cco.startDocument(0);
            // An attribute with no element open is XPTY0004 here.
            XPathException top = Assert.Throws<XPathException>(() =>
                cco.attribute(new NoNamespaceName("z"), BuiltInAtomicType.UNTYPED_ATOMIC, "4", Loc.NONE, 0));
            Assert.Equal("XPTY0004", top.getErrorCodeQName().getLocalPart());
            cco.startElement(new NoNamespaceName("f"), Untyped.INSTANCE, Loc.NONE, 0);
            cco.@namespace("q", A, 0);
            // Binding prefix q to a second URI on the same element is XQDY0102.
            XPathException clash = Assert.Throws<XPathException>(() => cco.@namespace("q", B, 0));
            Assert.Equal("XQDY0102", clash.getErrorCodeQName().getLocalPart());
            cco.append(StringValue.makeStringValue("a"));
            // An attribute after child content is XQTY0024.
            XPathException late = Assert.Throws<XPathException>(() =>
                cco.attribute(new NoNamespaceName("z"), BuiltInAtomicType.UNTYPED_ATOMIC, "4", Loc.NONE, 0));
            Assert.Equal("XQTY0024", late.getErrorCodeQName().getLocalPart());
            // Switching the host language mid-stream changes the codes: a namespace after content
            // is now XTDE0410.
            cco.setHostLanguage(Saxon.Api.HostLanguage.XSLT);
            Assert.Equal("XTDE0410", Assert.Throws<XPathException>(() => cco.@namespace("r", A, 0)).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void ComposesElementsUnderTheRulesOfComplexContent()
        {
            EventRecorder rec = new EventRecorder(new Configuration().makePipelineConfiguration());
            ComplexContentOutputter cco = new ComplexContentOutputter(rec);
            cco.open();
            // Top-level atomic values stay items.
            cco.append(new Int64Value(1));
            cco.append(new Int64Value(2));
            // The element's own prefix p is declared for another URI, so the element is renamed;
            // a later attribute replaces an earlier one of the same name; an attribute in a
            // namespace without a prefix gets one.
            cco.startElement(new FingerprintedQName("p", A, "e"), Untyped.INSTANCE, Loc.NONE, 0);
            cco.@namespace("p", B, 0);
            cco.attribute(new NoNamespaceName("x"), BuiltInAtomicType.UNTYPED_ATOMIC, "1", Loc.NONE, 0);
            cco.attribute(new NoNamespaceName("x"), BuiltInAtomicType.UNTYPED_ATOMIC, "2", Loc.NONE, 0);
            cco.attribute(new FingerprintedQName("", B, "y"), BuiltInAtomicType.UNTYPED_ATOMIC, "3", Loc.NONE, 0);
            // Adjacent atomic values inside an element are joined by a space.
            cco.append(StringValue.makeStringValue("a"));
            cco.append(StringValue.makeStringValue("b"));
            // Under the default host language, an attribute after text is XTDE0410.
            XPathException late = Assert.Throws<XPathException>(() =>
                cco.attribute(new NoNamespaceName("z"), BuiltInAtomicType.UNTYPED_ATOMIC, "4", Loc.NONE, 0));
            Assert.Equal("XTDE0410", late.getErrorCodeQName().getLocalPart());
            // Here the clash is XTDE0430. Element f stays open with the first q binding kept, so
            // the two endElement calls close f and then e.
            XPathException clash = Assert.Throws<XPathException>(() =>
            {
                cco.startElement(new NoNamespaceName("f"), Untyped.INSTANCE, Loc.NONE, 0);
                cco.@namespace("q", A, 0);
                cco.@namespace("q", B, 0);
            });
            Assert.Equal("XTDE0430", clash.getErrorCodeQName().getLocalPart());
            cco.endElement();
            cco.endElement();
            cco.close();

            // f's namespace list includes the bindings inherited from e.
            Assert.Equal(new[] {
                "open", "item 1", "item 2",
                "<p_1:e [x=2 p:y=3] {p:http://b p_1:http://a}",
                "text a", "sep  ", "text b",
                "<f [] {p:http://b p_1:http://a q:http://a}", "</>", "</>", "close"
            }, rec.events);
        }
    }
}
