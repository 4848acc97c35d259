using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    public class StylesheetCompilerTest
    {
        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' exclude-result-prefixes='f'>";

        private static PreparedStylesheet Compile(string body) =>
            Compilation.compileSingletonPackage(Config, new CompilerInfo(Config), new StreamSource(new StringReader(Head + body + "</xsl:stylesheet>"), "file:///style.xsl"));

        private static string Run(string body, string xml = "<doc/>") =>
            Transform((c, r) => c.applyTemplates(Doc(xml), r), Compile(body).newController());

        [Fact]
        public void TemplateRulesApplyTemplatesValueOfAndLiteralResultElements()
        {
            Assert.Equal("<out n=\"2\"><i>a</i><i>b</i></out>", Run(
                "<xsl:template match='/'><out n='{count(doc/x)}'><xsl:apply-templates select='doc/x'/></out></xsl:template>" +
                "<xsl:template match='x'><i><xsl:value-of select='.'/></i></xsl:template>", "<doc><x>a</x><x>b</x></doc>"));
        }
    }
}
