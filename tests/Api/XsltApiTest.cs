using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XsltApiTest
    {
        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:xs='http://www.w3.org/2001/XMLSchema' exclude-result-prefixes='xs'>";

        private static Stream Text(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        private static XsltExecutable Compile(Processor p, string body) =>
            p.NewXsltCompiler().Compile(Text(Head + body + "</xsl:stylesheet>"), new Uri("file:///style.xsl"));

        private static string Run(Processor p, XsltTransformer t)
        {
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            t.Run(s);
            return sw.ToString();
        }

        [Fact]
        public void CompileLoadAndRunWithParametersInitialTemplateAndInitialMode()
        {
            Processor p = new Processor();
            XsltExecutable exec = Compile(p,
                "<xsl:param name='n' as='xs:integer' select='1'/>" +
                "<xsl:template match='/'><r n='{$n + 1}'><xsl:apply-templates select='doc/x'/></r></xsl:template>" +
                "<xsl:template match='x'><i><xsl:value-of select='.'/></i></xsl:template>" +
                "<xsl:template match='x' mode='m'><j/></xsl:template>" +
                "<xsl:template match='/' mode='m'><xsl:message>m<xsl:value-of select='$n'/></xsl:message>" +
                "<xsl:result-document href='r.xml'><rd/></xsl:result-document><m><xsl:apply-templates select='doc/x' mode='m'/></m></xsl:template>" +
                "<xsl:template name='main'><t n='{$n}'/></xsl:template>");
            XsltTransformer t = exec.Load();
            t.SetInputStream(Text("<doc><x>a</x><x>b</x></doc>"), new Uri("file:///in.xml"));
            t.SetParameter(new QName("", "n"), new XdmAtomicValue(41));
            Assert.Equal("<r n=\"42\"><i>a</i><i>b</i></r>", Run(p, t));

            t = exec.Load();
            t.InitialTemplate = new QName("", "main");
            Assert.Equal("<t n=\"1\"/>", Run(p, t));

            t = exec.Load();
            t.SetInputStream(Text("<doc><x/></doc>"), new Uri("file:///in.xml"));
            t.InitialMode = new QName("", "m");
            List<string> messages = new List<string>();
            t.MessageListener = m => messages.Add(m.getStringValue());
            XdmDestination rd = new XdmDestination();
            t.ResultDocumentHandler = (href, baseUri) => href == "r.xml" ? rd : null;
            Assert.Equal("<m><j/></m>", Run(p, t));
            Assert.Equal(new[] { "m1" }, messages);
            Assert.Equal("<rd/>", rd.XdmNode.OuterXml);

            Xslt30Transformer t30 = exec.Load30();
            t30.SetStylesheetParameters(new Dictionary<QName, XdmValue> { { new QName("", "n"), new XdmAtomicValue(7) } });
            XdmDestination dest = new XdmDestination();
            t30.CallTemplate(new QName("", "main"), dest);
            Assert.Equal("<t n=\"7\"/>", dest.XdmNode.OuterXml);
        }

        [Fact]
        public void GlobalParametersAreListedWithTheirTypes()
        {
            Dictionary<QName, ParameterDetails> ps = Compile(new Processor(),
                "<xsl:param name='a' as='xs:integer*'/><xsl:param name='b' required='yes'/><xsl:variable name='v' select='1'/>" +
                "<xsl:template match='/'/>").GetGlobalParameters();
            Assert.Equal(2, ps.Count);
            XdmSequenceType a = ps[new QName("", "a")].DeclaredType;
            Assert.Equal("xs:integer", ((XdmAtomicType)a.ItemType).Name.ToString());
            Assert.Equal('*', a.OccurrenceIndicator);
            Assert.IsType<XdmAnyItemType>(ps[new QName("", "b")].DeclaredType.ItemType);
        }

        [Fact]
        public void StaticErrorsReportTheirCodeAndLine()
        {
            Processor p = new Processor();
            List<Error> reported = new List<Error>();
            XsltCompiler c = p.NewXsltCompiler();
            c.ErrorReporter = e => reported.Add(e);
            SaxonApiException ex = Assert.Throws<SaxonApiException>(() =>
                c.Compile(Text(Head + "\n<xsl:template match='/'>\n<xsl:value-of select='1 +'/></xsl:template></xsl:stylesheet>"), new Uri("file:///s.xsl")));
            Assert.Equal("XPST0003", ex.ErrorCode.LocalName);
            Assert.Equal(3, ex.LineNumber);
            Assert.Equal("XPST0003", reported[0].ErrorCode.LocalName);
            ex = Assert.Throws<SaxonApiException>(() => Compile(p, "\n\n<xsl:template match='/'><xsl:value-of select='$undeclared'/></xsl:template>"));
            Assert.Equal("XPST0008", ex.ErrorCode.LocalName);
            Assert.Equal(3, ex.LineNumber);
        }

        [Fact]
        public void LibraryPackagesAreCompiledLinkedAndImported()
        {
            Processor p = new Processor();
            XsltPackage pack = p.NewXsltCompiler().CompilePackage(Text(
                "<xsl:package name='http://example.com/lib' package-version='1.2' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template name='xsl:initial-template'><lib/></xsl:template><xsl:template name='lib' visibility='public'><lib/></xsl:template></xsl:package>"), new Uri("file:///lib.xsl"));
            Assert.Equal("http://example.com/lib", pack.PackageName);
            Assert.Equal("1.2", pack.Version);
            XdmDestination dest = new XdmDestination();
            pack.Link().Load30().CallTemplate(null, dest);
            Assert.Equal("<lib/>", dest.XdmNode.OuterXml);
            XsltCompiler c = p.NewXsltCompiler();
            c.ImportPackage(pack);
            XsltTransformer t = c.Compile(Text(Head + "<xsl:use-package name='http://example.com/lib' package-version='1.2'/>" +
                "<xsl:template name='xsl:initial-template'><main><xsl:call-template name='lib'/></main></xsl:template></xsl:stylesheet>"), new Uri("file:///s.xsl")).Load();
            Assert.Equal("<main><lib/></main>", Run(p, t));
            Assert.Throws<SaxonApiException>(() => new Processor().NewXsltCompiler().ImportPackage(pack));
        }
    
        [Fact]
        public void StaticParametersReachTheCompilerAndSchemaAwarenessNeedsALicence()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            c.SetParameter(new QName("", "debug"), new XdmAtomicValue(true));
            XsltTransformer t = c.Compile(Text(Head + "<xsl:param name='debug' static='yes' as='xs:boolean' select='false()'/>" +
                "<xsl:template name='xsl:initial-template'><r d='{$debug}'><x xsl:use-when='$debug'/><y xsl:use-when='not($debug)'/></r></xsl:template></xsl:stylesheet>"), new Uri("file:///s.xsl")).Load();
            Assert.Equal("<r d=\"true\"><x/></r>", Run(p, t));
            Assert.Throws<Saxon.Hej.trans.LicenseException>(() => c.SchemaAware = true);
            Assert.False(c.SchemaAware);
        }
    }
}
