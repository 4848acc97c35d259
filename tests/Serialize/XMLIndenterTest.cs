using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Xunit;
using static Saxon.Tests.Serialize.XMLEmitterTest;

namespace Saxon.Tests.Serialize
{
    public class XMLIndenterTest
    {
        [Fact]
        public void IndentsElementContentButNotMixedOrPreservedContent()
        {
            // The whitespace-only text is replaced by the indenter's own. Long attribute lists
            // wrap with an extra indent. Mixed content (m), suppress-indentation (s) and
            // xml:space="preserve" (p) keep their children on one line. The comment gets its own
            // line.
            string output = serialize("indent=yes|omit-xml-declaration=yes|suppress-indentation=s", r =>
            {
                start(r, "a");
                text(r, "\n   ");
                start(r, "b", "first", "11111111111111111111111111111111", "second", "22222222222222222222222222222222");
                r.endElement();
                start(r, "m");
                text(r, "x");
                start(r, "i");
                r.endElement();
                r.endElement();
                start(r, "d");
                start(r, "s");
                start(r, "t");
                r.endElement();
                r.endElement();
                r.endElement();
                // xml:space needs a name in the XML namespace, which the start helper cannot make
                // since it only creates no-namespace attributes.
                List<AttributeInfo> space = new List<AttributeInfo> { new AttributeInfo(new FingerprintedQName("xml", NamespaceUri.XML, "space"), null, "preserve", Loc.NONE, 0) };
                r.startElement(new NoNamespaceName("p"), Untyped.INSTANCE, SmallAttributeMap.of(space), NamespaceMap.emptyMap(), Loc.NONE, 0);
                start(r, "t");
                r.endElement();
                r.endElement();
                r.comment(Saxon.Hej.str.StringView.of("c"), Loc.NONE, 0);
                r.endElement();
            });
            Assert.Equal("<a>\n   <b first=\"11111111111111111111111111111111\"\n      second=\"22222222222222222222222222222222\"/>\n   <m>x<i/></m>\n   <d>\n      <s><t/></s>\n   </d>"
                + "\n   <p xml:space=\"preserve\"><t/></p>\n   <!--c-->\n</a>", output);
        }

        [Fact]
        public void HtmlIndenterKeepsInlineAndFormattedContentOnItsLine()
        {
            // No indent parameter is given, yet the html method indents. p has mixed content, pre
            // keeps its content as written, and ol is suppressed.
            string output = serialize("method=html|suppress-indentation=ol", r =>
            {
                start(r, "div");
                start(r, "p");
                text(r, "a ");
                start(r, "b");
                text(r, "b");
                r.endElement();
                r.endElement();
                start(r, "pre");
                start(r, "ul");
                r.endElement();
                r.endElement();
                start(r, "ol");
                start(r, "li");
                r.endElement();
                r.endElement();
                r.endElement();
            });
            Assert.Equal("<div>\n   <p>a <b>b</b></p>\n   <pre><ul></ul></pre>\n   <ol><li></li></ol>\n</div>", output);
        }
    }
}
