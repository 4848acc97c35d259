using System.IO;
using Saxon.Eej.serialize;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.serialize;
using Xunit;
using static Saxon.Tests.Serialize.XMLEmitterTest;

namespace Saxon.Tests.Serialize
{
    public class XQueryEmitterTest
    {
        /// <summary>
        /// Drives an XQueryEmitter directly, without the factory pipeline, to write &lt;a
        /// v="attribute"&gt;content&lt;/a&gt;.
        /// </summary>
        private static string Emit(string attribute, string content)
        {
            StringWriter sw = new StringWriter();
            XQueryEmitter e = new XQueryEmitter();
            e.setPipelineConfiguration(new Configuration().makePipelineConfiguration());
            e.setUnicodeWriter(new UnicodeWriterToWriter(sw));
            Properties p = new Properties();
            p.setProperty("omit-xml-declaration", "yes");
            e.setOutputProperties(p);
            e.open();
            start(e, "a", "v", attribute);
            text(e, content);
            e.endElement();
            e.close();
            return sw.ToString();
        }

        [Fact]
        public void LeavesEnclosedExpressionsUnescaped()
        {
            // Inside braces only string literals are escaped.
            Assert.Equal("<a v=\"{$x<1}&lt;\">{1<2} 3&lt;4 {'&amp;'}</a>", Emit("{$x<1}<", "{1<2} 3<4 {'&'}"));
        }

        [Fact]
        public void DoubledBracesAndUnfinishedRegionsAreEscaped()
        {
            // Doubled braces stand for literal braces, so the text between them is escaped like
            // plain content. A brace region that never closes is also escaped as plain text.
            Assert.Equal("<a v=\"x&lt;{\">a{{b&lt;c}}d {\"a&lt;b</a>", Emit("x<{", "a{{b<c}}d {\"a<b"));
        }
    }
}
