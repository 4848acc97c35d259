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

        [Fact]
        public void StaticParametersAreConvertedToTheirDeclaredType()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            c.SetParameter(new QName("", "n"), new XdmAtomicValue("5", new QName("http://www.w3.org/2001/XMLSchema", "untypedAtomic")));
            Assert.Equal("true", RunWith(p, c, "<xsl:param name='n' static='yes' as='xs:integer'/><xsl:template name='xsl:initial-template'><xsl:value-of select='$n instance of xs:integer'/></xsl:template>"));
            Assert.Equal("XTTE0570", Assert.Throws<SaxonApiException>(() => Compile(p, "<xsl:param name='sp' static='yes' as='xs:integer' select=\"'x'\"/>")).ErrorCode.LocalName);
        }

        [Fact]
        public void DtdAttributesOfTypeIdAndIdrefAreFoundByIdAndIdref()
        {
            Processor p = new Processor();
            XsltTransformer t = Compile(p, "<xsl:template match='/'><xsl:value-of select=\"count(id('a')), count(idref('a'))\"/></xsl:template>").Load();
            t.SetInputStream(Text("<!DOCTYPE r [<!ATTLIST e id ID #IMPLIED ref IDREF #IMPLIED>]><r><e id='a'/><e ref='a'/></r>"), new Uri("file:///in.xml"));
            Assert.Equal("1 1", Run(p, t));
        }

        [Fact]
        public void IdAttributesDeclaredInAnExternalDtdAreFound()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "d.dtd"), "<!ATTLIST item key ID #IMPLIED ref IDREF #IMPLIED>");
            Processor p = new Processor();
            XsltTransformer t = Compile(p, "<xsl:template match='/'><xsl:value-of select=\"id('b')/@n, count(idref('a')), element-with-id('a')/@n\"/></xsl:template>").Load();
            t.SetInputStream(Text("<!DOCTYPE doc SYSTEM 'd.dtd'><doc><item key='a' n='1'/><item key='b' n='2' ref='a'/></doc>"), new Uri(Path.Combine(dir, "in.xml")));
            Assert.Equal("2 1 1", Run(p, t));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CharacterMapsMayUseMapsDeclaredAfterThem()
        {
            Processor p = new Processor();
            Assert.Equal("<r>XYz</r>", RunWith(p, p.NewXsltCompiler(), "<xsl:output use-character-maps='a'/>" +
                "<xsl:character-map name='a' use-character-maps='b'><xsl:output-character character='x' string='X'/></xsl:character-map>" +
                "<xsl:character-map name='b'><xsl:output-character character='y' string='Y'/></xsl:character-map><xsl:template name='xsl:initial-template'><r>xyz</r></xsl:template>"));
            Assert.Equal("XTSE1600", Assert.Throws<SaxonApiException>(() => Compile(p, "<xsl:character-map name='c' use-character-maps='c'/>")).ErrorCode.LocalName);
        }

        private static string RunInitial(string body)
        {
            Processor p = new Processor();
            return RunWith(p, p.NewXsltCompiler(), body);
        }

        private static string DynamicErrorCode(string body) =>
            Assert.Throws<SaxonApiException>(() => RunInitial(body)).ErrorCode.LocalName;

        [Fact]
        public void AnalyzeStringFocusAndRegexGroupsInCalledTemplates()
        {
            Assert.Equal("a[2/4:1,,]b[4/4:2,2,]", RunInitial("<xsl:template name='xsl:initial-template'><xsl:analyze-string select=\"'a1b22'\" regex='([0-9])([0-9])?'>" +
                "<xsl:matching-substring>[<xsl:value-of select='position(), last()' separator='/'/>:<xsl:call-template name='g'/>]</xsl:matching-substring>" +
                "<xsl:non-matching-substring><xsl:value-of select='., regex-group(0)' separator=''/></xsl:non-matching-substring></xsl:analyze-string></xsl:template>" +
                "<xsl:template name='g'><xsl:value-of select='regex-group(1), regex-group(2), regex-group(9)' separator=','/></xsl:template>"));
            Assert.Equal("XTDE1150", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:analyze-string select=\"'a'\" regex='x?'><xsl:matching-substring/></xsl:analyze-string></xsl:template>"));
        }

        [Fact]
        public void MapInstructionRejectsDuplicateKeysAndSystemPropertiesNameTheProduct()
        {
            Assert.Equal("XTDE3365", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:sequence select='map:size($m)' xmlns:map='http://www.w3.org/2005/xpath-functions/map'/></xsl:template>" +
                "<xsl:variable name='m'><xsl:map><xsl:map-entry key='1' select='1'/><xsl:map-entry key='1' select='2'/></xsl:map></xsl:variable>"));
            Assert.Equal(Saxon.Hej.Version.getProductName() + " " + Saxon.Hej.Version.getProductVersion() + " yes", RunInitial("<xsl:template name='xsl:initial-template'>" +
                "<xsl:value-of select=\"system-property('xsl:product-name'), system-property('xsl:product-version'), system-property('xsl:supports-dynamic-evaluation')\"/></xsl:template>"));
        }

        [Fact]
        public void EvaluateCompilesItsXPathAtRunTime()
        {
            Assert.Equal("23 http://x/ 1", RunInitial("<xsl:function name='f:g' xmlns:f='urn:f'><xsl:param name='n'/><xsl:sequence select='$n + 1'/></xsl:function>" +
                "<xsl:template name='xsl:initial-template' xmlns:p='urn:p'><xsl:variable name='d'><p:x/><p:x/></xsl:variable><xsl:variable name='n'><q:e xmlns:q='urn:q'/></xsl:variable>" +
                "<xsl:evaluate xpath=\"'$a * 2 + count(p:x) + f:g($b)'\" context-item='$d' with-params=\"map{QName('', 'b'): 0}\" as='xs:integer' xmlns:f='urn:f'><xsl:with-param name='a' select='10'/></xsl:evaluate>" +
                "<xsl:text> </xsl:text><xsl:evaluate xpath=\"'static-base-uri()'\" base-uri='http://x/'/><xsl:text> </xsl:text>" +
                "<xsl:evaluate xpath=\"'count(//q:e)'\" context-item='$n' namespace-context='$n/*'/></xsl:template>"));
            Assert.Equal("XTDE3160", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:evaluate xpath=\"'1 +'\"/></xsl:template>"));
            Assert.Equal("XTTE3210", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:evaluate xpath=\"'.'\" context-item='1, 2'/></xsl:template>"));
        }

        [Fact]
        public void DecimalFormatsAreHonouredByFormatNumber()
        {
            string formats = "<xsl:decimal-format decimal-separator=',' grouping-separator='.'/><xsl:decimal-format name='f:x' NaN='none' minus-sign='~' xmlns:f='urn:f'/>";
            Assert.Equal("1.234,50 ~1 none", RunInitial(formats + "<xsl:template name='xsl:initial-template' xmlns:f='urn:f'>" +
                "<xsl:value-of select=\"format-number(1234.5, '#.##0,00'), format-number(-1, '0', 'f:x'), format-number(number('a'), '0', 'Q{urn:f}x')\"/></xsl:template>"));
            Assert.Equal("FODF1280", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:value-of select=\"format-number(1, '0', 'nope')\"/></xsl:template>"));
            Assert.Equal("XTSE1290", Assert.Throws<SaxonApiException>(() => Compile(new Processor(), "<xsl:decimal-format percent='!'/><xsl:decimal-format percent='?'/>")).ErrorCode.LocalName);
            Assert.Equal("XTSE1300", Assert.Throws<SaxonApiException>(() => Compile(new Processor(), "<xsl:decimal-format percent='.'/>")).ErrorCode.LocalName);
        }

        [Fact]
        public void CurrentOutputUriFollowsTheResultBeingWritten()
        {
            Processor p = new Processor();
            XsltTransformer t = Compile(p, "<xsl:template name='xsl:initial-template'><r a='{current-output-uri()}'>" +
                "<xsl:variable name='t'><v><xsl:value-of select='empty(current-output-uri())'/></v></xsl:variable><xsl:copy-of select='$t'/><f><xsl:value-of select='empty(f:c())' xmlns:f='urn:f'/></f>" +
                "<xsl:result-document href='sub.xml'><s u='{current-output-uri()}'/></xsl:result-document></r></xsl:template>" +
                "<xsl:function name='f:c' xmlns:f='urn:f'><xsl:sequence select='current-output-uri()'/></xsl:function>").Load();
            t.InitialTemplate = new QName("http://www.w3.org/1999/XSL/Transform", "initial-template");
            t.BaseOutputUri = new Uri("file:///out/main.xml");
            XdmDestination sub = new XdmDestination();
            t.ResultDocumentHandler = (href, baseUri) => sub;
            Assert.Equal("<r a=\"file:///out/main.xml\"><v>true</v><f>true</f></r>", Run(p, t));
            Assert.Equal("<s u=\"file:///out/sub.xml\"/>", sub.XdmNode.OuterXml);
            Assert.Equal("XTDE1480", DynamicErrorCode("<xsl:template name='xsl:initial-template'><xsl:variable name='v'><xsl:result-document href='x.xml'/></xsl:variable><xsl:sequence select='$v'/></xsl:template>"));
        }

        [Fact]
        public void UsePackageVersionRangesOverridesAndAccepts()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            foreach (string v in new[] { "1.5", "2.0" })
            {
                c.ImportPackage(c.CompilePackage(Text("<xsl:package name='urn:v' package-version='" + v + "' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                    "<xsl:template name='t' visibility='public'>" + v + "</xsl:template><xsl:template name='fin' visibility='final'/></xsl:package>"), new Uri("file:///v.xsl")));
            }
            string Use(string range, string inside = "") => RunWith(p, c, "<xsl:use-package name='urn:v' package-version='" + range + "'>" + inside + "</xsl:use-package>" +
                "<xsl:template name='xsl:initial-template'><xsl:call-template name='t'/></xsl:template>");
            Assert.Equal("1.5|1.5|2.0|2.0|1.5", string.Join("|", Use("1.*"), Use("1.0 to 1.9"), Use("1+"), Use("*"), Use("to 1.9, 3.*")));
            Assert.Equal("over", Use("1.*", "<xsl:override><xsl:template name='t'>over</xsl:template></xsl:override>"));
            string Code(string range, string inside) => Assert.Throws<SaxonApiException>(() => Use(range, inside)).ErrorCode.LocalName;
            Assert.Equal("XTSE3000", Code("3.*", ""));
            Assert.Equal("XTSE3060", Code("*", "<xsl:override><xsl:template name='fin'/></xsl:override>"));
            Assert.Equal("XTSE3058", Code("*", "<xsl:override><xsl:template name='none'/></xsl:override>"));
            Assert.Equal("XTSE3030", Code("*", "<xsl:accept component='template' names='none' visibility='public'/>"));
            Assert.Equal("XTSE3040", Code("*", "<xsl:accept component='template' names='fin' visibility='public'/>"));
        }

        [Fact]
        public void AFinalModeOfAUsedPackageAppliesItsRulesAndIsNotOverridden()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            c.ImportPackage(c.CompilePackage(Text("<xsl:package name='urn:base' package-version='1.0' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:mode name='fm' visibility='final'/><xsl:template match='.' mode='fm'>F<xsl:value-of select='.'/></xsl:template></xsl:package>"), new Uri("file:///b.xsl")));
            string Use(string inside) => RunWith(p, c, "<xsl:use-package name='urn:base'>" + inside + "</xsl:use-package><xsl:template name='xsl:initial-template'><xsl:apply-templates select='1, 2' mode='fm'/></xsl:template>");
            Assert.Equal("F1F2", Use(""));
            Assert.Equal("XTSE3060", Assert.Throws<SaxonApiException>(() => Use("<xsl:override><xsl:template match='.' mode='fm'/></xsl:override>")).ErrorCode.LocalName);
        }

        [Fact]
        public void OverridesBindReferencesWithinTheUsedPackage()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            c.ImportPackage(c.CompilePackage(Text("<xsl:package name='urn:o' package-version='1.0' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:l='urn:l'>" +
                "<xsl:function name='l:f' visibility='public'><xsl:sequence select=\"'lib-f'\"/></xsl:function><xsl:function name='l:a' visibility='abstract'/>" +
                "<xsl:template name='t' visibility='public'>lib-t</xsl:template>" +
                "<xsl:mode name='m' visibility='public'/><xsl:template match='.' mode='m'>L<xsl:value-of select='.'/></xsl:template>" +
                "<xsl:template name='main-of-lib' visibility='public'><xsl:value-of select='l:f(), l:a()'/>,<xsl:call-template name='t'/><xsl:apply-templates select='1, 2' mode='m'/></xsl:template></xsl:package>"), new Uri("file:///o.xsl")));
            string Use(string overrides, string a = "<xsl:override><xsl:function name='l:a'>abs</xsl:function>") => RunWith(p, c, "<xsl:use-package name='urn:o' xmlns:l='urn:l'>" + a + overrides +
                "</xsl:override></xsl:use-package><xsl:template name='xsl:initial-template'><xsl:call-template name='main-of-lib'/></xsl:template>");
            Assert.Equal("lib-f abs,lib-tL1L2", Use(""));
            Assert.Equal("over-f abs,over-tL1O", Use("<xsl:function name='l:f' xmlns:l='urn:l'>over-f</xsl:function><xsl:template name='t'>over-t</xsl:template>" +
                "<xsl:template match='.[. = 2]' mode='m'>O</xsl:template>"));
            string Code(string a) => Assert.Throws<SaxonApiException>(() => Use("", a)).ErrorCode.LocalName;
            Assert.Equal("XTSE3080 XTDE3052", Code("<xsl:override>") + " " + Code("<xsl:accept component='function' names='l:a' visibility='hidden'/><xsl:override>"));
        }

        [Fact]
        public void TemplateRulesOfTheUsedPackageApplyTheOverridingMode()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            c.ImportPackage(c.CompilePackage(Text("<xsl:package name='urn:r' package-version='1.0' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:mode name='m' visibility='public'/><xsl:template match='.' mode='m'>L<xsl:value-of select='.'/></xsl:template>" +
                "<xsl:template match='.' mode='n'>N<xsl:apply-templates select='1, 2' mode='m'/></xsl:template>" +
                "<xsl:template name='go' visibility='public'><xsl:apply-templates select='0' mode='n'/></xsl:template></xsl:package>"), new Uri("file:///r.xsl")));
            Assert.Equal("NL1O", RunWith(p, c, "<xsl:use-package name='urn:r'><xsl:override><xsl:template match='.[. = 2]' mode='m'>O</xsl:template></xsl:override></xsl:use-package>" +
                "<xsl:template name='xsl:initial-template'><xsl:call-template name='go'/></xsl:template>"));
        }

        [Fact]
        public void AnEmbeddedStylesheetElementIsCompiled()
        {
            Processor p = new Processor();
            Saxon.Hej.tree.tiny.TinyBuilder builder = new Saxon.Hej.tree.tiny.TinyBuilder(p.Implementation.makePipelineConfiguration());
            Saxon.Hej.@event.Sender.send(new Saxon.Ejavax.xml.transform.stream.StreamSource(new StringReader("<?xml-stylesheet href='#s1'?><doc>" +
                Head.Replace("<xsl:stylesheet", "<xsl:stylesheet id='s1'") + "<xsl:template match='/'><r><xsl:value-of select='count(//data)'/></r></xsl:template></xsl:stylesheet><data/></doc>"), "file:///doc.xml"), builder, null);
            XdmNode doc = (XdmNode)XdmValue.Wrap(builder.getCurrentRoot());
            XsltTransformer t = p.NewXsltCompiler().CompileAssociatedStylesheet(doc).Load();
            t.InitialContextNode = doc;
            Assert.Equal("<r>1</r>", Run(p, t));
        }

        [Fact]
        public void ExplainWritesTheCompiledStylesheet()
        {
            Processor p = new Processor();
            StringWriter sw = new StringWriter();
            Compile(p, "<xsl:template name='main'><r/></xsl:template>").Explain(p.NewSerializer(sw));
            Assert.Contains("<stylesheet", sw.ToString());
            Assert.Contains("main", sw.ToString());
        }

        [Fact]
        public void OnCloseActionsRunWhenTheTransformerIsClosed()
        {
            Processor p = new Processor();
            XsltTransformer t = Compile(p, "<xsl:template name='main'><r/></xsl:template>").Load();
            t.InitialTemplate = new QName("", "main");
            int closed = 0;
            t.OnClose(() => closed++);
            t.Run(new XdmDestination());
            t.Close();
            Assert.Equal(1, closed);
        }

        [Fact]
        public void AModuleResolverReturningNullLeavesTheDefaultResolution()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xsl");
            File.WriteAllText(path, Head + "<xsl:template name='main'><r/></xsl:template></xsl:stylesheet>");
            try
            {
                Processor p = new Processor();
                XsltCompiler c = p.NewXsltCompiler();
                c.StylesheetModuleResolver = r => null;
                XsltTransformer t = c.Compile(new Uri(path)).Load();
                t.InitialTemplate = new QName("", "main");
                Assert.Equal("<r/>", Run(p, t));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AModuleReadFromAResolversReaderHasTheRequestedUriAsItsBase()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "inc.xsl"), Head + "<xsl:template name='main'><r/></xsl:template></xsl:stylesheet>");
            try
            {
                Processor p = new Processor();
                XsltCompiler c = p.NewXsltCompiler();
                c.StylesheetModuleResolver = r => r.Uri.ToString().EndsWith("main.xsl") ? new TextResource(new StringReader(Head + "<xsl:include href='inc.xsl'/></xsl:stylesheet>"), null) : null;
                XsltTransformer t = c.Compile(new Uri(Path.Combine(dir, "main.xsl"))).Load();
                t.InitialTemplate = new QName("", "main");
                Assert.Equal("<r/>", Run(p, t));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StylesheetsAreNotParsedWithTheSourceDocumentOptions()
        {
            Processor p = new Processor();
            p.SetConfigurationProperty(Feature.STRIP_WHITESPACE, "all");
            p.SetConfigurationProperty(Feature.DTD_VALIDATION, true);
            XsltTransformer t = Compile(p, "<xsl:template name='main'>[<xsl:text> </xsl:text>]</xsl:template>").Load();
            t.InitialTemplate = new QName("", "main");
            Assert.Equal("[ ]", Run(p, t));
        }

        [Fact]
        public void NumberStartAtIsAListOfIntegers()
        {
            Processor p = new Processor();
            Assert.Equal("012|1.0.0 1.0.1 1.1.0 1.1.1 ", RunWith(p, p.NewXsltCompiler(), "<xsl:template name='xsl:initial-template'>" +
                "<xsl:variable name='d'><r><i/><i/><i/></r></xsl:variable><xsl:variable name='m'><r><s><i/><i/></s><s><i/><i/></s></r></xsl:variable>" +
                "<xsl:for-each select='$d/r/i'><xsl:number start-at='0'/></xsl:for-each>|<xsl:for-each select='$m//i'>" +
                "<xsl:number level='multiple' count='r|s|i' start-at='1 0' format='1.1 '/></xsl:for-each></xsl:template>"));
            Assert.Equal("567", Licence.Behind.Run(Licence.Behind.Compile("<xsl:template name='main'><xsl:variable name='d'><r><i/><i/><i/></r></xsl:variable>" +
                "<xsl:for-each select='$d/r/i'><xsl:number level='any' start-at='5'/></xsl:for-each></xsl:template>")));
        }

        [Fact]
        public void NumberUsesTheNumbererOfItsLang()
        {
            Processor p = new Processor();
            Assert.Equal("drei", RunWith(p, p.NewXsltCompiler(), "<xsl:template name='xsl:initial-template'><xsl:number value='3' format='w' lang='de'/></xsl:template>"));
        }

        [Fact]
        public void FunctionArgumentsAreConvertedInXPath10CompatibilityMode()
        {
            Processor p = new Processor();
            XsltTransformer t = p.NewXsltCompiler().Compile(Text(Head.Replace("3.0", "1.0") + "<xsl:output method='text'/><xsl:template match='/'><xsl:value-of select=\"concat(" +
                "substring(//n, 1), string-length(//n), concat(//n, 'x'), number(//n), name(//n), contains(//n, '4'), substring(12345, 2), string-length(12), substring('abcdef', '2', '3'))\"/>" +
                "</xsl:template></xsl:stylesheet>"), new Uri("file:///s.xsl")).Load();
            t.SetInputStream(Text("<v><n>3</n><n>4.5</n></v>"), new Uri("file:///in.xml"));
            Assert.Equal("313x3nfalse23452bcd", Run(p, t));
        }

        [Fact]
        public void ACopiedElementInheritsTheNamespacesOfItsNewParent()
        {
            Processor p = new Processor();
            Assert.Equal("o u xml", RunWith(p, p.NewXsltCompiler(), "<xsl:template name='xsl:initial-template'><xsl:variable name='src'><a xmlns:u='urn:u'/></xsl:variable>" +
                "<xsl:variable name='out'><out xmlns:o='urn:o'><xsl:copy-of select='$src/a'/></out></xsl:variable><xsl:value-of select='sort(in-scope-prefixes($out/out/a))'/></xsl:template>"));
        }

        private static string RunWith(Processor p, XsltCompiler c, string body)
        {
            XsltTransformer t = c.Compile(Text(Head + body + "</xsl:stylesheet>"), new Uri("file:///s.xsl")).Load();
            t.InitialTemplate = new QName("http://www.w3.org/1999/XSL/Transform", "initial-template");
            return Run(p, t);
        }
    }
}
