using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Hej.trans;
using Saxon.Tests.Licence;
using Xunit;

namespace Saxon.Tests.Streaming
{
    public class StreamingTest
    {
        private const string Doc = "<doc><item n='1'>a</item><item n='2'>b</item><other>c</other><item n='3'>d</item></doc>";

        [Fact]
        public void WithoutLicenceStreamableModeIsRefusedAndSourceDocumentRunsUnstreamed()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                Processor p = new Processor(true);
                XsltExecutable x = LicenceGateTest.Compile(p, "<xsl:mode streamable='yes'/><xsl:template match='item'><i/></xsl:template>");
                XsltTransformer t = x.Load();
                t.SetInputStream(new MemoryStream(Encoding.UTF8.GetBytes(Doc)), new Uri("file:///in.xml"));
                foreach (Action run in new Action[] { () => x.Load30().ApplyTemplates(new MemoryStream(Encoding.UTF8.GetBytes(Doc)), new Uri("file:///in.xml"), p.NewSerializer(new StringWriter())),
                    () => t.Run(p.NewSerializer(new StringWriter())) })
                {
                    Assert.Contains("A license is needed to use streaming", Assert.Throws<LicenseException>(run).Message);
                }
                string source = "<xsl:template name='main'><xsl:source-document href='" + WriteDoc(dir) + "' streamable='{0}'><r><xsl:value-of select='doc/item'/></r></xsl:source-document></xsl:template>";
                Assert.EndsWith(">a b d</r>", Run(p, string.Format(source, "yes")));
                Assert.Equal(Run(p, string.Format(source, "no")), Run(p, string.Format(source, "yes")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        private static string WriteDoc(string dir)
        {
            string path = Path.Combine(dir, "in.xml");
            File.WriteAllText(path, Doc);
            return new Uri(path).ToString();
        }

        private static string Run(Processor p, string body)
        {
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            Xslt30Transformer t = LicenceGateTest.Compile(p, body).Load30();
            t.CallTemplate(new QName("", "main"), s);
            return sw.ToString();
        }

        [Fact]
        public void TemplateRulesStreamAsUnstreamed()
        {
            var (s, u) = StreamHarness.RunTemplates("<xsl:mode streamable='yes' on-no-match='shallow-skip'/><xsl:template match='item'><i n='{@n}'/></xsl:template>", Doc);
            Assert.Equal(u, s);
        }

        [Theory]
        [InlineData("<xsl:function name='f:f' streamability='absorbing' xmlns:f='urn:f'><xsl:param name='n' as='node()'/><xsl:sequence select='count($n/following::*)'/></xsl:function>",
            "Cannot use the following axis")]
        [InlineData("<xsl:mode streamable='yes'/><xsl:template match='item'><i/></xsl:template>", "Streaming is disabled for this Saxon Configuration")]
        public void UnstreamableFunctionOrTemplateRuleIsReportedWithXTSE3430AndTheReason(string body, string reason)
        {
            XPathException e = Assert.Throws<XPathException>(() => Behind.CompilePackage(body, 30));
            Assert.Equal("XTSE3430", e.getErrorCodeQName().getLocalPart());
            Assert.Contains(reason, e.Message);
        }

        [Fact]
        public void StringValueOfACrawlingSelectionIsNotStreamable()
        {
            var pss = StreamHarness.Compile(new EnterpriseConfiguration(),
                "<xsl:template name='main'><xsl:source-document href='x.xml' streamable='yes'><r><xsl:value-of select='doc//item'/></r></xsl:source-document></xsl:template>");
            List<string> reasons = new List<string>();
            Assert.Equal(Posture.ROAMING, StreamHarness.Analyse(StreamHarness.SourceDocumentOf(pss).getBody(), reasons).getPosture());
            Assert.Contains(reasons, r => r.Contains("in crawling posture"));
        }

        [Theory]
        [InlineData("<xsl:for-each select='doc/item'><i n='{@n}'><xsl:value-of select='.'/></i></xsl:for-each>")]
        [InlineData("<xsl:value-of select='boolean(doc/item)'/>")]
        [InlineData("<xsl:for-each select='doc/*'><xsl:sequence select='copy-of(.)'/></xsl:for-each>")]
        [InlineData("<xsl:fork><xsl:sequence><c><xsl:value-of select='count(doc/item)'/></c></xsl:sequence><xsl:sequence><s><xsl:value-of select='sum(doc/item/@n)'/></s></xsl:sequence></xsl:fork>")]
        [InlineData("<xsl:for-each-group select='doc/*' group-adjacent='local-name()'><g k='{current-grouping-key()}' n='{count(current-group())}'/></xsl:for-each-group>")]
        [InlineData("<xsl:value-of select='insert-before((\"x\", \"y\"), 5, data(doc/item/@n))'/>")]
        [InlineData("<xsl:apply-templates select='doc/item'/>")]
        [InlineData("<xsl:fork><xsl:sequence><xsl:value-of select='count(doc/item[@n != 2])'/></xsl:sequence><xsl:sequence><xsl:copy-of select='doc/item[@n = 2]'/></xsl:sequence><xsl:sequence><xsl:apply-templates select='doc/item[@n = 3]'/></xsl:sequence></xsl:fork>")]
        [InlineData("<xsl:for-each select='doc/item'><i c='{accumulator-before(\"c\")}'/></xsl:for-each><n><xsl:value-of select='accumulator-after(\"c\")'/></n>")]
        [InlineData("<xsl:value-of select='xml-to-json(doc/nothing)'/>")]
        [InlineData("<xsl:value-of select='doc/item[1]/@n != 1'/>")]
        [InlineData("<a c='{count(ancestor-or-self::node())}'/><xsl:for-each select='doc/item'><i c='{count(ancestor::*)}'/></xsl:for-each>")]
        public void StreamedBodyGivesTheUnstreamedResult(string body)
        {
            var (s, u) = StreamHarness.Run("<xsl:accumulator name='c' initial-value='0' streamable='yes'><xsl:accumulator-rule match='item' select='$value + 1'/></xsl:accumulator>"
                + "<xsl:mode streamable='yes'/><xsl:template match='item'><t n='{@n}'/></xsl:template>"
                + "<xsl:template name='main'><xsl:source-document href='x.xml' streamable='yes' use-accumulators='c'><r>" + body + "</r></xsl:source-document></xsl:template>", Doc);
            Assert.Equal(u, s);
        }
    }
}
