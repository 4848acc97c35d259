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
        [Fact]
        public void LeavesEnclosedExpressionsUnescaped()
        {
            StringWriter sw = new StringWriter();
            XQueryEmitter e = new XQueryEmitter();
            e.setPipelineConfiguration(new Configuration().makePipelineConfiguration());
            e.setUnicodeWriter(new UnicodeWriterToWriter(sw));
            Properties p = new Properties();
            p.setProperty("omit-xml-declaration", "yes");
            e.setOutputProperties(p);
            e.open();
            start(e, "a", "v", "{$x<1}<");
            text(e, "{1<2} 3<4 {'&'}");
            e.endElement();
            e.close();
            // Inside braces only string literals are escaped.
            Assert.Equal("<a v=\"{$x<1}&lt;\">{1<2} 3&lt;4 {'&amp;'}</a>", sw.ToString());
        }
    }
}
