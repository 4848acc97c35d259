using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    public class StylesheetCompilerTest
    {
        /// <summary>
        /// The prefix f is declared for function and template names, and its namespace is kept out
        /// of the output.
        /// </summary>
        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' exclude-result-prefixes='f'>";

        private static PreparedStylesheet Compile(string body, CompilerInfo info = null) =>
            Compilation.compileSingletonPackage(Config, info ?? new CompilerInfo(Config), new StreamSource(new StringReader(Head + body + "</xsl:stylesheet>"), "file:///style.xsl"));

        private static string Run(string body, string xml = "<doc/>", GlobalParameterSet parameters = null)
        {
            XsltController controller = Compile(body).newController();
            if (parameters != null)
            {
                // Global parameters must be set before the transformation runs.
                controller.initializeController(parameters);
            }
            return Transform((c, r) => c.applyTemplates(Doc(xml), r), controller);
        }

        /// <summary>
        /// Assert.Throws demands exactly XPathException, not a subclass.
        /// </summary>
        private static XPathException Error(string body, CompilerInfo info = null) => Assert.Throws<XPathException>(() => Compile(body, info));

        /// <summary>Resolves module URIs to stylesheet texts held in a dictionary.</summary>
        private sealed class Modules : JJ_ResourceResolver
        {
            internal readonly Dictionary<string, string> texts = new Dictionary<string, string>();

            /// <summary>
            /// URIs missing from texts resolve to null.
            /// </summary>
            public Source resolve(JJ_ResourceRequest request) =>
                texts.TryGetValue(request.uri, out string text) ? new StreamSource(new StringReader(text), request.uri) : null;
        }

        [Fact]
        public void TemplateRulesApplyTemplatesValueOfAndLiteralResultElements()
        {
            // The attribute set adds s. n is count(doc/x) = 2. where-populated drops the empty ul
            // but keeps p.
            Assert.Equal("<out s=\"1\" n=\"2\"><i>a</i><i>b</i><p>1</p></out>", Run(
                "<xsl:attribute-set name='as'><xsl:attribute name='s' select='1'/></xsl:attribute-set>" +
                "<xsl:template match='/'><out n='{count(doc/x)}' xsl:use-attribute-sets='as'><xsl:apply-templates select='doc/x'/>" +
                "<xsl:where-populated><ul><xsl:apply-templates select='doc/none'/></ul><p>1</p></xsl:where-populated></out></xsl:template>" +
                "<xsl:template match='x'><i><xsl:value-of select='.'/></i></xsl:template>", "<doc><x>a</x><x>b</x></doc>"));
        }

        [Fact]
        public void ModesPrioritiesNextMatchAndBuiltInRules()
        {
            // x matches the priority-2 rule, whose mode m upper-cases a. y and z print their
            // names, then next-match reaches the built-in text rule for y and the priority -1 rule
            // for z. The c text falls to the built-in rule. w copies <x/> through the shallow-copy
            // mode.
            Assert.Equal("[A]y2z(b)c|<x/>", Run(
                "<xsl:template match='x' priority='2'>[<xsl:apply-templates mode='m'/>]</xsl:template>" +
                "<xsl:template match='x'>low</xsl:template>" +
                "<xsl:template match='text()' mode='m'><xsl:value-of select='upper-case(.)'/></xsl:template>" +
                "<xsl:template match='y|z'><xsl:value-of select='name()'/><xsl:next-match/></xsl:template>" +
                "<xsl:template match='z' priority='-1'>(<xsl:value-of select='.'/>)</xsl:template>" +
                "<xsl:template match='w'>|<xsl:apply-templates mode='copy'/></xsl:template>" +
                "<xsl:mode name='copy' on-no-match='shallow-copy'/>",
                "<doc><x>a</x><y>2</y><z>b</z>c<w><x/></w></doc>"));
        }

        [Fact]
        public void NamedTemplatesWithParamsTunnelParamsAndContextItem()
        {
            // d falls back to its default. The tunnel q skips f:t and the call to inner, and still
            // reaches inner's tunnel param.
            Assert.Equal("3:d;7:d;t", Run(
                "<xsl:template match='/'><xsl:call-template name='f:t'><xsl:with-param name='p' select='3'/><xsl:with-param name='q' select=\"'t'\" tunnel='yes'/></xsl:call-template>" +
                "<xsl:call-template name='f:t'><xsl:with-param name='p' select='7'/></xsl:call-template><xsl:apply-templates select='doc'><xsl:with-param name='q' select=\"'t'\" tunnel='yes'/></xsl:apply-templates></xsl:template>" +
                "<xsl:template name='f:t'><xsl:param name='p' as='xs:integer' required='yes' xmlns:xs='http://www.w3.org/2001/XMLSchema'/><xsl:param name='d' select=\"'d'\"/>" +
                "<xsl:value-of select='$p, $d' separator=':'/>;</xsl:template>" +
                "<xsl:template match='doc'><xsl:call-template name='inner'/></xsl:template>" +
                "<xsl:template name='inner'><xsl:param name='q' tunnel='yes'/><xsl:value-of select='$q'/></xsl:template>"));
            // 20000 nested calls in tail position must not exhaust the stack.
            Assert.Equal("done", Run("<xsl:template match='/'><xsl:call-template name='loop'><xsl:with-param name='n' select='20000'/></xsl:call-template></xsl:template>" +
                "<xsl:template name='loop'><xsl:param name='n'/><xsl:choose><xsl:when test='$n = 0'>done</xsl:when><xsl:otherwise>" +
                "<xsl:call-template name='loop'><xsl:with-param name='n' select='$n - 1'/></xsl:call-template></xsl:otherwise></xsl:choose></xsl:template>"));
            // A required param not supplied gives XTSE0690. A with-param the template does not
            // declare gives XTSE0680. An unknown template name gives XTSE0650.
            Assert.Equal("XTSE0690", Error("<xsl:template name='a'><xsl:param name='p' required='yes'/></xsl:template><xsl:template name='b'><xsl:call-template name='a'/></xsl:template>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0680", Error("<xsl:template name='a'/><xsl:template name='b'><xsl:call-template name='a'><xsl:with-param name='x' select='1'/></xsl:call-template></xsl:template>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0650", Error("<xsl:template name='b'><xsl:call-template name='none'/></xsl:template>").getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void LocalAndGlobalVariablesAndGlobalParameters()
        {
            GlobalParameterSet ps = new GlobalParameterSet();
            ps.put(new StructuredQName("", NamespaceUri.NULL, "p"), new StringValue("given"));
            // Globals may refer forward: g = 3 * 2 = 6 and x = 12. p comes from ps, and d from its
            // default.
            Assert.Equal("<r>given default 6 <t>tree</t>12</r>", Run(
                "<xsl:param name='p'/><xsl:param name='d' select=\"'default'\"/><xsl:variable name='g' select='$h * 2'/><xsl:variable name='h' select='3'/>" +
                "<xsl:variable name='tree'><t>tree</t></xsl:variable>" +
                "<xsl:template match='/'><xsl:variable name='x' select='$g * 2'/><r><xsl:value-of select='$p, $d, $g'/><xsl:text> </xsl:text><xsl:copy-of select='$tree'/> <xsl:value-of select='$x'/></r></xsl:template>", "<doc/>", ps));
            // Two globals with the same name and precedence conflict.
            Assert.Equal("XTSE0630", Error("<xsl:variable name='v'/><xsl:variable name='v'/>").getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void ForEachSortForEachGroupAndMerge()
        {
            // The sort is descending: c b a. Groups are sorted descending by key: b holds n 2, a
            // holds n 1 and 3. The merge sees key 1 only in a, key 2 in both, and key 3 only in b.
            Assert.Equal("c b a|b:2;a:1,3|1a 2ab 3b", Run(
                "<xsl:template match='/'><xsl:for-each select='doc/i'><xsl:sort select='.' order='descending'/><xsl:value-of select='.'/><xsl:if test='position() ne last()'><xsl:text> </xsl:text></xsl:if></xsl:for-each>|" +
                "<xsl:for-each-group select='doc/i' group-by='@k'><xsl:sort select='current-grouping-key()' order='descending'/><xsl:value-of select='current-grouping-key()'/>:<xsl:value-of select='current-group()/@n' separator=','/>" +
                "<xsl:if test='position() ne last()'>;</xsl:if></xsl:for-each-group>|" +
                "<xsl:merge><xsl:merge-source name='a' select='1 to 2'><xsl:merge-key select='.'/></xsl:merge-source><xsl:merge-source name='b' select='2 to 3'><xsl:merge-key select='.'/></xsl:merge-source>" +
                "<xsl:merge-action><xsl:value-of select=\"current-merge-key(), 'a'[exists(current-merge-group('a'))], 'b'[exists(current-merge-group('b'))]\" separator=''/><xsl:if test='current-merge-key() lt 3'><xsl:text> </xsl:text></xsl:if></xsl:merge-action></xsl:merge></xsl:template>",
                "<doc><i k='a' n='1'>a</i><i k='b' n='2'>c</i><i k='a' n='3'>b</i></doc>"));
        }

        [Fact]
        public void KeysNumbersFunctionsAndMaps()
        {
            // q under the second p numbers as 2.a. sq(3) = 9. A snapshot keeps only the ancestors
            // of q, not their other children, so doc has 1 child there.
            Assert.Equal("Bob|2.a.|9|1 2|1 Bob", Run(
                "<xsl:key name='k' match='p' use='@id'/>" +
                "<xsl:function name='f:sq' as='xs:integer' xmlns:xs='http://www.w3.org/2001/XMLSchema'><xsl:param name='n' as='xs:integer'/><xsl:sequence select='$n * $n'/></xsl:function>" +
                "<xsl:template match='/'><xsl:value-of select=\"key('k', 'b')/@name\"/>|<xsl:apply-templates select='//q'/>|<xsl:value-of select='f:sq(3)'/>|" +
                "<xsl:variable name='m' as='map(*)'><xsl:map><xsl:map-entry key=\"'a'\" select='1'/><xsl:map-entry key=\"'b'\">2</xsl:map-entry></xsl:map></xsl:variable><xsl:value-of select='$m?a, $m?b'/>|<xsl:value-of select='count(snapshot(//q)/../../*), snapshot(//q)/../@name'/></xsl:template>" +
                "<xsl:template match='q'><xsl:number level='multiple' count='p|q' format='1.a.'/></xsl:template>",
                "<doc><p id='a' name='Al'/><p id='b' name='Bob'><q/></p></doc>"));
            // A stylesheet function name must be in a namespace.
            Assert.Equal("XTSE0740", Error("<xsl:function name='nonamespace'/>").getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void KeyWithTwoArgumentsSearchesTheWholeDocument()
        {
            // A key lookup made deep in the tree still searches the whole document.
            Assert.Equal("Two", Run("<xsl:key name='byId' match='book' use='@id'/><xsl:template match='/'><xsl:apply-templates select='//ref'/></xsl:template>" +
                "<xsl:template match='ref'><xsl:value-of select=\"key('byId', @to)/@t\"/></xsl:template>", "<lib><book id='b2' t='Two'/><refs><ref to='b2'/></refs></lib>"));
        }

        [Fact]
        public void TailCallsOfTemplateRulesRunWithTheirOwnFocus()
        {
            Assert.Equal("(a)(b)", Run("<xsl:template match='/'><xsl:apply-templates select='a, a/b'/></xsl:template><xsl:template match='*'>(<xsl:value-of select='name()'/>)</xsl:template>", "<a><b/></a>"));
            // position() inside the called template is that of the apply-templates selection: 1
            // then 2.
            Assert.Equal("[1 1][2 2]", Run("<xsl:template match='/'><xsl:apply-templates select='*/x'/></xsl:template><xsl:template match='x'><xsl:call-template name='t'/></xsl:template>" +
                "<xsl:template name='t'>[<xsl:value-of select='@n, position()'/>]</xsl:template>", "<d><x n='1'/><x n='2'/></d>"));
        }

        [Fact]
        public void ContextItemUnderAnEmptyFocusIsNoStaticError()
        {
            // The context item inside an empty iteration is never evaluated, so it raises no
            // error.
            Assert.Equal("0 0|", Run("<xsl:template match='/'><xsl:value-of select='count(() ! .), count(()[. = 1])'/>|<xsl:for-each select='()'><xsl:value-of select='.'/></xsl:for-each></xsl:template>"));
        }

        [Fact]
        public void BackwardsCompatibleBehaviourOfVersion10()
        {
            // In 1.0 mode value-of takes the first item only, and arithmetic on an empty value or
            // a string gives NaN. The inner version='3.0' restores joining all values.
            Assert.Equal("Ada|NaN|NaN|Ada Alan", Run("<xsl:template match='/' version='1.0'><xsl:value-of select='//p/@name'/>|<xsl:value-of select='@nothing + 1'/>|<xsl:value-of select=\"1 + 'a'\"/>|" +
                "<xsl:value-of select='//p/@name' version='3.0'/></xsl:template>", "<d><p name='Ada'/><p name='Alan'/></d>"));
        }

        [Fact]
        public void DefaultCollationHtmlCollationAndSortLanguage()
        {
            // At primary strength case is ignored, so a and A are equal and not less. German sort
            // puts ä with a. By default b comes before B; upper-first reverses that.
            Assert.Equal("0 true true false|true|äbBz|äBbz", Run("<xsl:template match='/' default-collation='http://www.w3.org/2013/collation/UCA?lang=en;strength=primary'>" +
                "<xsl:value-of select=\"compare('a', 'A'), 'a' eq 'A', 'a' = 'A', 'a' lt 'A'\"/>|" +
                "<xsl:value-of select=\"compare('aB', 'Ab', 'http://www.w3.org/2005/xpath-functions/collation/html-ascii-case-insensitive') = 0\"/>|" +
                "<xsl:for-each select=\"'z', 'ä', 'b', 'B'\"><xsl:sort lang='de'/><xsl:value-of select='.'/></xsl:for-each>|" +
                "<xsl:for-each select=\"'z', 'ä', 'b', 'B'\"><xsl:sort lang='de' case-order='upper-first'/><xsl:value-of select='.'/></xsl:for-each></xsl:template>"));
        }

        [Fact]
        public void StripSpaceAppliesToDocumentsTheStylesheetLoads()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<x>\n  <y/>\n  <z/>\n</x>");
            string uri = new System.Uri(file).AbsoluteUri;
            // strip-space reaches doc(), document() and xsl:source-document alike: only the 2
            // elements remain, without the whitespace text.
            Assert.Equal("2 2 2", Run($"<xsl:strip-space elements='*'/><xsl:template match='/'><xsl:value-of select=\"count(doc('{uri}')/*/node()), count(document('{uri}')/*/node())\"/>" +
                $"<xsl:source-document href='{uri}'><xsl:value-of select='\" \", count(*/node())' separator=''/></xsl:source-document></xsl:template>"));
            File.Delete(file);
        }

        [Fact]
        public void IterateTryAccumulatorAndAnalyzeString()
        {
            // regex-group(1) is the first digit of each match. The text between matches goes to
            // non-matching-substring.
            Assert.Equal("(a)[1:12](b)[3:345]", Run("<xsl:template match='/'><xsl:analyze-string select=\"'a12b345'\" regex='([0-9])[0-9]*'>" +
                "<xsl:matching-substring>[<xsl:value-of select='regex-group(1), .' separator=':'/>]</xsl:matching-substring>" +
                "<xsl:non-matching-substring>(<xsl:value-of select='.'/>)</xsl:non-matching-substring></xsl:analyze-string></xsl:template>"));
            // The running sum reaches 1 + 2 + 3 = 6 >= 5 and breaks with 6. on-completion sees the
            // full 1..3 sum, also 6. 1 div 0 raises FOAR0001. Each i gets the count after it: 1
            // and 2.
            Assert.Equal("6|6|ok|caught FOAR0001|1,2", Run(
                "<xsl:accumulator name='count' initial-value='0'><xsl:accumulator-rule match='i' select='$value + 1'/></xsl:accumulator>" +
                "<xsl:mode use-accumulators='count'/>" +
                "<xsl:template match='/'><xsl:iterate select='1 to 10'><xsl:param name='sum' select='0'/>" +
                "<xsl:choose><xsl:when test='$sum ge 5'><xsl:break select='$sum'/></xsl:when><xsl:otherwise><xsl:next-iteration><xsl:with-param name='sum' select='$sum + .'/></xsl:next-iteration></xsl:otherwise></xsl:choose></xsl:iterate>|" +
                "<xsl:iterate select='1 to 3'><xsl:param name='s' select='0'/><xsl:on-completion select='$s'/><xsl:next-iteration><xsl:with-param name='s' select='$s + .'/></xsl:next-iteration></xsl:iterate>|" +
                "<xsl:try>ok<xsl:catch>bad</xsl:catch></xsl:try>|" +
                "<xsl:try><xsl:value-of select='1 div 0'/><xsl:catch errors='err:FOAR0001' xmlns:err='http://www.w3.org/2005/xqt-errors'>caught <xsl:value-of select='local-name-from-QName($err:code)'/></xsl:catch></xsl:try>|" +
                "<xsl:value-of select='doc/i/accumulator-after(\"count\")' separator=','/></xsl:template>",
                "<doc><i/><i/><x/></doc>"));
        }

        [Fact]
        public void IncludeAndImportWithPrecedencesAndApplyImports()
        {
            Modules modules = new Modules();
            // The import has lower precedence, so main's x wins and apply-imports reaches the
            // imported x. The included y has main's precedence and beats the imported y.
            modules.texts["urn:imp"] = Head + "<xsl:template match='x'>imported</xsl:template><xsl:template match='y'>y-imported</xsl:template></xsl:stylesheet>";
            modules.texts["urn:inc"] = Head + "<xsl:template match='y'>y-included</xsl:template></xsl:stylesheet>";
            CompilerInfo info = new CompilerInfo(Config);
            info.setResourceResolver(modules);
            PreparedStylesheet pss = Compile("<xsl:import href='urn:imp'/><xsl:include href='urn:inc'/>" +
                "<xsl:template match='x'>main(<xsl:apply-imports/>)</xsl:template>", info);
            Assert.Equal("main(imported)y-included", Transform((c, r) => c.applyTemplates(Doc("<doc><x/><y/></doc>"), r), pss.newController()));
            // A module that includes itself gives XTSE0180.
            modules.texts["urn:self"] = Head + "<xsl:include href='urn:self'/></xsl:stylesheet>";
            Assert.Equal("XTSE0180", Error("<xsl:include href='urn:self'/>", info).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void UseWhenStaticParametersTextValueTemplatesAndCurrent()
        {
            // debug is static, so use-when picks the template at compile time. current() is the
            // document node, so both x match @n = 1 and the count is 2. The attribute select 1, 2
            // gives "1 2".
            string body = "<xsl:param name='debug' static='yes' select='false()'/>" +
                "<xsl:template match='/' use-when='$debug'>debug</xsl:template>" +
                "<xsl:template match='/' use-when='not($debug)' expand-text='yes'>{system-property('xsl:version')} {count(//x[@n = current()//x[1]/@n])}" +
                "<xsl:element name='e{1+1}'><xsl:attribute name='a' select='1, 2'/></xsl:element><xsl:variable name='tv' select='7'/>{$tv}</xsl:template>";
            Assert.Equal("3.0 2<e2 a=\"1 2\"/>7", Run(body, "<doc><x n='1'/><x n='1'/></doc>"));
            CompilerInfo info = new CompilerInfo(Config);
            // Setting the static param at compile time switches to the other template.
            info.setParameter(new StructuredQName("", NamespaceUri.NULL, "debug"), BooleanValue.TRUE);
            Assert.Equal("debug", Transform((c, r) => c.applyTemplates(Doc("<doc/>"), r), Compile(body, info).newController()));
        }

        [Fact]
        public void SimplifiedStylesheetNamespaceAliasAndShadowAttributes()
        {
            // A literal result element with xsl:version is the whole stylesheet.
            PreparedStylesheet simplified = Compilation.compileSingletonPackage(Config, new CompilerInfo(Config), new StreamSource(new StringReader(
                "<out xsl:version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:value-of select='count(//x)'/></out>"), "file:///s.xsl"));
            Assert.Equal("<out>2</out>", Transform((c, r) => c.applyTemplates(Doc("<doc><x/><x/></doc>"), r), simplified.newController()));
            // a is aliased to the xsl namespace on output. The shadow attribute _select is
            // expanded at compile time with $sel = 'x', giving count(//x) = 2.
            Assert.Equal("<xsl:stylesheet xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">2</xsl:stylesheet>", Run(
                "<xsl:namespace-alias stylesheet-prefix='a' result-prefix='xsl' xmlns:a='urn:alias'/><xsl:param name='sel' static='yes' select=\"'x'\"/>" +
                "<xsl:template match='/'><a:stylesheet xmlns:a='urn:alias'><xsl:value-of _select='count(//{$sel})'/></a:stylesheet></xsl:template>", "<doc><x/><x/></doc>"));
        }

        [Fact]
        public void UsePackageSeesPublicComponentsAndExposedOnes()
        {
            CompilerInfo info = new CompilerInfo(Config);
            Compilation lib = new Compilation(Config, info);
            // expose makes f:twice public. hidden stays private, so the user package cannot see it
            // and gets XPST0008. twice($v) is 2 * 5 = 10.
            lib.compilePackage(new StreamSource(new StringReader(
                "<xsl:package name='urn:lib' package-version='1.0' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f'>" +
                "<xsl:expose component='function' names='f:twice' visibility='public'/>" +
                "<xsl:function name='f:twice'><xsl:param name='x'/><xsl:sequence select='2 * $x'/></xsl:function>" +
                "<xsl:variable name='v' select='5' visibility='public'/><xsl:variable name='hidden' select='0'/>" +
                "<xsl:template name='t' visibility='public'>[<xsl:value-of select='f:twice($v)'/>]</xsl:template></xsl:package>"), "file:///lib.xsl"));
            info.getPackageLibrary().addPackage(lib.getPackageData());
            Assert.Equal("[10]10", Transform((c, r) => c.applyTemplates(Doc("<doc/>"), r),
                Compile("<xsl:use-package name='urn:lib' package-version='1.0'/><xsl:template match='/'><xsl:call-template name='t'/><xsl:value-of select='f:twice($v)'/></xsl:template>", info).newController()));
            Assert.Equal("XPST0008", Error("<xsl:use-package name='urn:lib'/><xsl:template match='/'><xsl:value-of select='$hidden'/></xsl:template>", info).getErrorCodeQName().getLocalPart());
            // An unknown package name gives XTSE3000.
            Assert.Equal("XTSE3000", Error("<xsl:use-package name='urn:none'/>", info).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void StaticErrorsGiveTheirCodeAndLine()
        {
            XPathException e = Error("\n<xsl:template match='/'>\n<xsl:value-of select='1 +'/></xsl:template>");
            Assert.Equal("XPST0003", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(3, e.getLocator().getLineNumber());
            e = Error("<xsl:template match='/'>\n\n<xsl:sequence select='$undeclared'/></xsl:template>");
            Assert.Equal("XPST0008", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(3, e.getLocator().getLineNumber());
            // XTSE0010 is an instruction at top level. XTSE0090 is an unknown attribute. XTSE0500
            // is a template with neither match nor name. XTSE0280 is an undeclared prefix.
            // XTSE0340 is a bad pattern. XTSE1650 is import-schema without schema awareness.
            Assert.Equal("XTSE0010", Error("<xsl:value-of select='1'/>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0090", Error("<xsl:template match='/' bogus='1'/>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0500", Error("<xsl:template/>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0280", Error("<xsl:template name='nope:t'/>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0340", Error("<xsl:template match='a+'/>").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE1650", Error("<xsl:import-schema namespace='urn:s'/>").getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void InheritNamespacesNoKeepsTheNamespacesFromTheChildren()
        {
            // Without inheritance b sees only the xml namespace (1). With inheritance it also sees
            // p (2). xsl:inherit-namespaces on a literal element and inherit-namespaces on
            // xsl:copy both give 1.
            Assert.Equal("1 2 1 1", Run("<xsl:template match='/'><xsl:variable name='t'><xsl:element name='p:a' namespace='urn:p' inherit-namespaces='no'><b/></xsl:element>" +
                "<xsl:element name='p:a' namespace='urn:p'><b/></xsl:element><q:a xmlns:q='urn:q' xsl:inherit-namespaces='no'><xsl:element name='b'/></q:a></xsl:variable>" +
                "<xsl:variable name='c'><xsl:for-each select='$t/*[2]'><xsl:copy inherit-namespaces='no'><b/></xsl:copy></xsl:for-each></xsl:variable>" +
                "<xsl:value-of select='($t, $c)/*/count(b/namespace::*)'/></xsl:template>"));
        }

        [Fact]
        public void ParseIetfDateAndStreamAvailableAreThere()
        {
            // GMT becomes Z. The two-digit year 94 becomes 1994. EST becomes -05:00. The numeric
            // +0500 wins over the name in parentheses. Missing seconds become 00.
            Assert.Equal("1994-06-06T07:29:35Z 2013-06-06T11:54:45-05:00 1994-06-06T07:29:00+05:00 false", Run("<xsl:template match='/'><xsl:value-of select=\"" +
                "parse-ietf-date('Wed, 6 Jun 94 07:29:35 GMT'), parse-ietf-date('Wed Jun 06 11:54:45 EST 2013'), parse-ietf-date(' monday, 06-jun-1994 7:29 +0500 (EST)'), stream-available('file:///in.xml')\"/></xsl:template>"));
            // 31 February gives FORG0010.
            Assert.Equal("FORG0010", DynamicError("<xsl:template match='/'><xsl:value-of select=\"parse-ietf-date('31 Feb 2000 00:00')\"/></xsl:template>"));
        }

        /// <summary>
        /// These bodies compile; they fail only while running.
        /// </summary>
        private static string DynamicError(string body, string xml = "<doc/>") => Assert.Throws<XPathException>(() => Run(body, xml)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NodeConstructorsGroupingNumberingAndTheirDynamicErrors()
        {
            // copy-namespaces='no' drops n from the copied x, while copy-of y keeps it. The
            // comment gets a space between adjacent hyphens and after a trailing hyphen. The PI
            // loses its leading spaces, and ?> becomes ? >. Grouping: starting-with h gives 1 and
            // 23; adjacent @c gives 1, an empty group, 2 and 3. The third p is the 5th p or h. The
            // format (i|1) gives iv and 1,234.
            Assert.Equal("<x>c</x><y xmlns:n=\"urn:n\">t</y><p:e xmlns:p=\"urn:e\"><!--a- -b- --></p:e><?pi d? >?>|<g>1</g><g>23</g>|<g>1</g><g/><g>2</g><g>3</g>|5(iv|1,234)", Run(
                "<xsl:template match='/'><xsl:for-each select='x'><xsl:copy copy-namespaces='no'>c</xsl:copy><xsl:copy-of select='y'/></xsl:for-each>" +
                "<xsl:element name='p:e' namespace='urn:e'><xsl:comment>a--b-</xsl:comment></xsl:element><xsl:processing-instruction name='pi'>  d?&gt;</xsl:processing-instruction>|" +
                "<xsl:for-each-group select='x/r/*' group-starting-with='h'><g><xsl:value-of select='current-group()' separator=''/></g></xsl:for-each-group>|" +
                "<xsl:for-each-group select='x/r/*' group-adjacent='@c'><g><xsl:value-of select='current-group()' separator=''/></g></xsl:for-each-group>|" +
                "<xsl:for-each select='x/r/p[3]'><xsl:number level='any' count='p|h'/></xsl:for-each> <xsl:number value='4, 1234' format='(i|1)' grouping-size='3' grouping-separator=','/></xsl:template>",
                "<x xmlns:n='urn:n' a='1'><y>t</y><r><h c='x'/><p c='x'>1</p><h c='y'/><p c='x'>2</p><p c='y'>3</p></r></x>"));
            // A PI named xml gives XTDE0890, and the invalid name 1x gives XTDE0820. A terminating
            // message reports its own error-code. A negative number gives XTDE0980. Merge input
            // out of key order gives XTDE2220.
            Assert.Equal("XTDE0890", DynamicError("<xsl:template match='/'><xsl:processing-instruction name=\"{'xml'}\"/></xsl:template>"));
            Assert.Equal("XTDE0820", DynamicError("<xsl:template match='/'><xsl:element name=\"{'1x'}\"/></xsl:template>"));
            Assert.Equal("E1", DynamicError("<xsl:template match='/'><xsl:message terminate='yes' error-code='e:E1' xmlns:e='urn:e'>stop</xsl:message></xsl:template>"));
            Assert.Equal("XTDE0980", DynamicError("<xsl:template match='/'><xsl:number value='-1'/></xsl:template>"));
            Assert.Equal("XTDE2220", DynamicError("<xsl:template match='/'><xsl:merge><xsl:merge-source select='2, 1'><xsl:merge-key select='.'/></xsl:merge-source><xsl:merge-action/></xsl:merge></xsl:template>"));
        }

        [Fact]
        public void TryRulesAccumulatorsKeysAndParametersAtTheirDynamicErrors()
        {
            // Catch clauses are tried in order and the first match wins. The partial output of the
            // try is discarded. accumulator-before is 0 at the root and counts each i on entry: 1,
            // 2.
            Assert.Equal("caught|0 1 2", Run("<xsl:accumulator name='n' initial-value='0'><xsl:accumulator-rule match='i' select='$value + 1'/></xsl:accumulator><xsl:mode use-accumulators='n'/>" +
                "<xsl:template match='/'><xsl:try>partial<xsl:value-of select='1 idiv 0'/><xsl:catch errors='*:XTDE0000'>wrong</xsl:catch><xsl:catch errors='*:FOAR0001'>caught</xsl:catch></xsl:try>|" +
                "<xsl:value-of select='accumulator-before(\"n\"), doc/i/accumulator-before(\"n\")'/></xsl:template>", "<doc><i/><i/></doc>"));
            // With no matching catch the original error propagates.
            Assert.Equal("FOAR0001", DynamicError("<xsl:template match='/'><xsl:try><xsl:value-of select='1 idiv 0'/><xsl:catch errors='*:XTDE0000'/></xsl:try></xsl:template>"));
            // An unknown key name gives XTDE1260. An unknown accumulator gives XTDE3340.
            // on-no-match='fail' at the root gives XTDE0555. A required param of a template rule
            // that is not supplied gives XTDE0700.
            Assert.Equal("XTDE1260", DynamicError("<xsl:template match='/'><xsl:value-of select=\"key(string(doc), 'x')\"/></xsl:template>", "<doc>nokey</doc>"));
            Assert.Equal("XTDE3340", DynamicError("<xsl:template match='/'><xsl:value-of select='accumulator-after(string(doc))'/></xsl:template>", "<doc>none</doc>"));
            Assert.Equal("XTDE0555", DynamicError("<xsl:mode on-no-match='fail'/>"));
            Assert.Equal("XTDE0700", DynamicError("<xsl:template match='/'><xsl:param name='p' required='yes'/></xsl:template>"));
        }
    }
}
