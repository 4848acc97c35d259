using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    /// <summary>xsl:fork, xsl:where-populated with xsl:on-empty, mode warnings, parameter coercion and the 4.0 for-each separator, through Saxon.Api.</summary>
    public class XsltFeaturesApiTest
    {
        /// <summary>
        /// Compiles body inside an xsl:stylesheet of the given version, runs it on a fixed source
        /// document and returns the serialized result. Reports go to errors when given; param is
        /// bound to the global parameter $p.
        /// </summary>
        private static string Run(string body, string version = "3.0", List<Error> errors = null, XdmValue param = null)
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            // Other versions also switch the compiler's language version; for 3.0 only the version
            // attribute is written.
            if (version != "3.0")
            {
                c.XsltLanguageVersion = version;
            }
            XsltTransformer t = c.Compile(new MemoryStream(Encoding.UTF8.GetBytes(
                "<xsl:stylesheet version='" + version + "' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" + body + "</xsl:stylesheet>")),
                new Uri("file:///style.xsl")).Load();
            // Expected results rely on this input: two x elements holding "a" and "b", then an
            // empty y.
            t.SetInputStream(new MemoryStream(Encoding.UTF8.GetBytes("<doc><x>a</x><x>b</x><y/></doc>")), new Uri("file:///in.xml"));
            if (param != null)
            {
                t.SetParameter(new QName("", "p"), param);
            }
            if (errors != null)
            {
                t.ErrorReporter = errors.Add;
            }
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            // Without the declaration the result compares as bare markup.
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            t.Run(s);
            return sw.ToString();
        }

        [Fact]
        public void ForkAndWherePopulatedWithOnEmpty()
        {
            // In r the count and '|' are adjacent atomic values, hence "2 |". In n every item is
            // deemed empty, so on-empty gives "none". In p, q counts as empty despite its
            // attribute, and so does y, leaving only x. Empty e, document nodes and '' are
            // dropped, so $w holds two items.
            Assert.Equal("<r>2 |<g k=\"a\"/><g k=\"b\"/>ab<n>none</n><p><x>a</x></p>[<e a=\"1\">t</e>]2</r>", Run(
                "<xsl:template match='/'><r><xsl:fork><xsl:sequence select='count(//x)'/><xsl:sequence select=\"'|'\"/>" +
                "<xsl:for-each-group select='//x' group-by='.'><g k='{current-grouping-key()}'/></xsl:for-each-group></xsl:fork>" +
                "<xsl:variable name='v'><xsl:fork><xsl:sequence select='string-join(//x)'/></xsl:fork></xsl:variable><xsl:value-of select='$v'/>" +
                "<n><xsl:where-populated><ul><xsl:apply-templates select='//z'/></ul><xsl:comment/><xsl:sequence select=\"'', map{}, []\"/></xsl:where-populated>" +
                "<xsl:on-empty>none</xsl:on-empty></n>" +
                "<p><xsl:where-populated><q a='1'/><xsl:copy-of select='//y, //x[1]'/></xsl:where-populated><xsl:on-empty>none</xsl:on-empty></p>" +
                "[<xsl:sequence><xsl:where-populated><e a='1'>t</e><e a='2'/><xsl:document/></xsl:where-populated></xsl:sequence>]" +
                "<xsl:variable name='w' as='item()*'><xsl:where-populated><e>t</e><e/><xsl:document/><xsl:sequence select=\"'', 'z'\"/></xsl:where-populated></xsl:variable>" +
                "<xsl:value-of select='count($w)'/>" +
                "</r></xsl:template>"));
        }

        [Fact]
        public void ModeWarningsAndMultipleMatches()
        {
            List<Error> errors = new List<Error>();
            // The text nodes find no template rule, so the built-in rule copies "ab" and each
            // raises a warning. y matches both rules at priority 1, the later one ("B") is used,
            // and a third warning is raised.
            Assert.Equal("<r>ab|B</r>", Run(
                "<xsl:mode warning-on-no-match='yes' warning-on-multiple-match='yes'/>" +
                "<xsl:template match='/'><r><xsl:apply-templates select='doc/x/text()'/>|<xsl:apply-templates select='doc/y'/></r></xsl:template>" +
                "<xsl:template match='y' priority='1'>A</xsl:template><xsl:template match='*' priority='1'>B</xsl:template>", "3.0", errors));
            // The message lists every report, so a wrong count shows what arrived.
            Assert.True(errors.Count == 3, string.Join("\n", errors.ConvertAll(e => e.Message)));
            Assert.All(errors, e => Assert.True(e.IsWarning));
            Assert.Contains("/doc[1]/x[2]/text()[1]", errors[1].Message);
            Assert.Contains("Several template rules", errors[2].Message);

            // The explicit equal priorities make both rules tie for y; with
            // on-multiple-match='fail' that is dynamic error XTDE0540.
            SaxonApiException fail = Assert.Throws<SaxonApiException>(() => Run(
                "<xsl:mode on-multiple-match='fail'/><xsl:template match='/'><xsl:apply-templates select='doc/y'/></xsl:template>" +
                "<xsl:template match='y' priority='2'>A</xsl:template><xsl:template match='doc/*' priority='2'>B</xsl:template>"));
            Assert.Equal("XTDE0540", fail.ErrorCode.LocalName);
        }

        [Fact]
        public void StylesheetParametersAreCoercedToTheirTypes()
        {
            const string body = "<xsl:param name='p' as='xs:double' xmlns:xs='http://www.w3.org/2001/XMLSchema'/>" +
                "<xsl:template match='/'><r><xsl:value-of select='$p instance of xs:double, $p' xmlns:xs='http://www.w3.org/2001/XMLSchema'/></r></xsl:template>";
            // An xs:integer 3 is promoted to xs:double and prints as "3".
            Assert.Equal("<r>true 3</r>", Run(body, param: new XdmAtomicValue(3)));
            // xs:untypedAtomic is cast to the declared type; a plain xs:string is not, giving
            // XTTE0590.
            Assert.Equal("<r>true 2.5</r>", Run(body, param: new XdmAtomicValue("2.5", new QName("http://www.w3.org/2001/XMLSchema", "untypedAtomic"))));
            Assert.Equal("XTTE0590", Assert.Throws<SaxonApiException>(() => Run(body, param: new XdmAtomicValue("2.5"))).ErrorCode.LocalName);
        }

        [Fact]
        public void ForEachSeparatorInXslt40()
        {
            // The separator goes between items only. In $v it is a text node "1" from the count of
            // y, mapped to '-' below. The last '-' is literal, so "a-b-" shows that nothing
            // follows the final item.
            Assert.Equal("<r>a, b</r><s>a-b-</s>", Run(
                "<xsl:template match='/'><r><xsl:for-each select='//x' separator=', '><xsl:value-of select='.'/></xsl:for-each></r>" +
                "<xsl:variable name='v' as='item()*'><xsl:for-each select='//x' separator='{count(//y)}'><xsl:sequence select='string(.)'/></xsl:for-each></xsl:variable>" +
                "<s><xsl:value-of select=\"$v ! (if (. instance of text()) then '-' else .)\" separator=''/>-</s></xsl:template>", "4.0"));
        }

        [Fact]
        public void TreeModelAndExpandAttributeDefaultsShapeTheSourceDocument()
        {
            Processor p = new Processor();
            // With the linked tree and no default expansion, the DTD default for d is not added.
            // So count(/a/@d) is 0 and the source is a linked-tree DocumentImpl.
            p.SetConfigurationProperty(Feature.TREE_MODEL_NAME, "linkedTree");
            p.SetConfigurationProperty(Feature.EXPAND_ATTRIBUTE_DEFAULTS, false);
            XsltTransformer t = p.NewXsltCompiler().Compile(new MemoryStream(Encoding.UTF8.GetBytes("<xsl:stylesheet version='3.0' " +
                "xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><xsl:value-of select='count(/a/@d)'/></xsl:template></xsl:stylesheet>")), new Uri("file:///s.xsl")).Load();
            t.SetInputStream(new MemoryStream(Encoding.UTF8.GetBytes("<!DOCTYPE a [<!ATTLIST a d CDATA 'x'>]><a/>")), new Uri("file:///in.xml"));
            XdmDestination d = new XdmDestination();
            t.Run(d);
            Assert.Equal("0", d.XdmNode.StringValue);
            Assert.IsType<Saxon.Hej.tree.linked.DocumentImpl>(t.InitialContextNode.Implementation);
        }
    }
}
