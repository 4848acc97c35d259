using System.IO;
using System.Linq;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Query
{
    public class XQueryTest
    {
        private static readonly Configuration Config = new Configuration();

        /// <summary>Supplies the library module "m.xq" from memory, declining other locations.</summary>
        private class Modules : ModuleURIResolver
        {
            /// <summary>
            /// Only the first location hint is examined, and the module is returned whatever
            /// namespace is requested; null declines.
            /// </summary>
            public StreamSource[] resolve(string moduleURI, string baseURI, string[] locations) => locations[0] != "m.xq" ? null : new[] {
                new StreamSource(new StringReader("module namespace m = 'http://m'; declare variable $m:ten := 10;"
                    + " declare function m:add($x) { $x + $m:ten + m:one() }; declare %private function m:one() { 1 };"), "file:///m.xq") };
        }

        private static XQueryExpression Compile(string query)
        {
            StaticQueryContext sqc = Config.newStaticQueryContext();
            // A fresh static context per call keeps the resolver off the shared configuration's
            // defaults.
            sqc.setModuleURIResolver(new Modules());
            return sqc.compileQuery(query);
        }

        private static string Run(string query)
        {
            StringWriter sw = new StringWriter();
            Properties props = new Properties();
            props.setProperty("omit-xml-declaration", "yes");
            Compile(query).run(new DynamicQueryContext(Config), new StreamResult(sw), props);
            return sw.ToString();
        }

        /// <summary>
        /// ThrowsAny also accepts subclasses of XPathException.
        /// </summary>
        private static string Code(System.Action action) => Assert.ThrowsAny<XPathException>(action).getErrorCodeQName().getLocalPart();

        [Fact]
        public void PrologFlworAndConstructors()
        {
            Assert.Equal("<p:list xmlns:p=\"http://p\" n=\"3\"><p:i v=\"2\">1</p:i><p:i v=\"4\">2</p:i><p:i v=\"6\">3</p:i></p:list>",
                Run("declare namespace p = 'http://p'; declare variable $n := 3; declare function local:twice($x) { 2 * $x };"
                    + " <p:list n='{$n}'>{ for $i in 1 to $n return <p:i v='{local:twice($i)}'>{$i}</p:i> }</p:list>"));
        }

        [Fact]
        public void ConstructorContentRules()
        {
            // The newline in the attribute becomes a space, and the enclosed 1, 2 joins with a
            // space. Boundary whitespace around <c/> is stripped, and adjacent {1}{2} join with no
            // separator.
            Assert.Equal("<a b=\"x y 1 2\"><c/>12&lt;A</a>", Run("<a b='x\ny {1, 2}'>  <c/>  {1}{2}&lt;&#65;</a>"));
            Assert.Equal("<a> <b/> </a>", Run("declare boundary-space preserve; <a> <b/> </a>"));
            Assert.Equal("<e n=\"1 2\">t<!--c--></e><p:x xmlns:p=\"http://u\"/>",
                Run("element e { attribute n { 1 to 2 }, text { 't' }, comment { 'c' } }, element { QName('http://u', 'p:x') } { }"));
            Assert.Equal("XQST0118", Code(() => Compile("<a></b>")));
        }

        [Fact]
        public void TypeswitchSwitchAndTryCatch()
        {
            // 3 matches the integer case, giving 4. case 2 and case 3 share one branch. $err:code
            // is the caught QName.
            Assert.Equal("4 two err:FOAR0001", Run("typeswitch (3) case xs:string return 's' case $i as xs:integer return $i + 1 default return 0,"
                + " switch (2) case 1 return 'one' case 2 case 3 return 'two' default return 'x', try { 1 div 0 } catch err:FOAR0001 { $err:code }"));
        }

        [Fact]
        public void LibraryModuleImportedByLocation()
        {
            Assert.Equal("16 10", Run("import module namespace m = 'http://m' at 'm.xq'; m:add(5), $m:ten"));
            // The private m:one cannot be called from the importing query.
            Assert.Equal("XPST0017", Code(() => Compile("import module namespace m = 'http://m' at 'm.xq'; m:one()")));
            // The resolver still returns m.xq, whose declared namespace differs from the one
            // imported.
            Assert.Equal("XQST0059", Code(() => Compile("import module namespace m = 'http://other' at 'm.xq'; 1")));
        }

        [Fact]
        public void DecimalFormatDeclarations()
        {
            // With separator ',' and grouping '.', 1234.5 becomes 1.234,5. -123 takes the negative
            // subpicture after '|', so no minus sign is added. -5 has no negative subpicture, so
            // minus-sign ~ is prefixed. -1 div 0e0 is negative infinity, shown with Inf and the
            // default minus.
            Assert.Equal("1.234,5 (123) ~5 -Inf",
                Run("declare default decimal-format decimal-separator = ',' grouping-separator = '.' infinity = 'Inf';"
                    + " declare decimal-format local:p pattern-separator = '|' minus-sign = '~';"
                    + " format-number(1234.5, '#.##0,0'), format-number(-123, '0|(0)', 'local:p'), format-number(-5, '0', 'local:p'),"
                    + " format-number(-1 div 0e0, '0')"));
            // percent must be a single character.
            Assert.Equal("XQST0097", Code(() => Compile("declare default decimal-format percent = 'pc'; 1")));
            // digit '.' clashes with the same format's decimal separator '.'.
            Assert.Equal("XQST0098", Code(() => Compile("declare decimal-format local:d digit = '.'; 1")));
            // The default decimal format is declared twice.
            Assert.Equal("XQST0111", Code(() => Compile("declare default decimal-format NaN = 'x'; declare default decimal-format digit = '!'; 1")));
        }

        [Fact]
        public void DefaultCollationUsedByComparisons()
        {
            // Primary strength ignores case, so a and A compare equal and neither is less than the
            // other.
            Assert.Equal("0 true true false", Run("declare default collation 'http://www.w3.org/2013/collation/UCA?strength=primary';"
                + " compare('a', 'A'), 'a' = 'A', 'a' eq 'A', 'a' lt 'A'"));
        }

        [Fact]
        public void ExternalVariableAndContextItem()
        {
            // $y defaults to 2, so $x = 21 gives 42.
            XQueryExpression q = Compile("declare variable $x as xs:integer external; declare variable $y external := 2; $x * $y, string(.)");
            DynamicQueryContext dqc = new DynamicQueryContext(Config);
            dqc.setParameter(new StructuredQName("", NamespaceUri.NULL, "x"), new Int64Value(21));
            dqc.setContextValue(new StringValue("c"));
            Assert.Equal("42 c", string.Join(" ", q.evaluate(dqc).Select(i => i.getStringValue())));
            // With neither $x nor a context item supplied, the error comes at evaluation, not at
            // compilation.
            Assert.Equal("XPDY0002", Code(() => q.evaluate(new DynamicQueryContext(Config))));
        }

        [Fact]
        public void StaticAndDynamicErrors()
        {
            XPathException e = Assert.Throws<XPathException>(() => Compile("let $a := 1\nreturn $a +"));
            Assert.Equal("XPST0003", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(2, e.getLocator().getLineNumber());
            Assert.Equal(12, e.getLocator().getColumnNumber());
            Assert.Equal("FOAR0001", Code(() => Run("declare function local:f($x) { $x div 0 }; local:f(1)")));
        }

        [Fact]
        public void LoadXqueryModuleFunction()
        {
            XPathEvaluator xpe = new XPathEvaluator(Config);
            FunctionLibraryList library = new FunctionLibraryList();
            library.addFunctionLibrary(Saxon.Eej.functions.registry.XPath40FunctionSet.getInstance());
            library.addFunctionLibrary(Config.makeStandardFunctionLibrary(31));
            xpe.getStaticContext().setFunctionLibrary(library);
            string Eval(string xpath)
            {
                XPathExpression exp = xpe.createExpression(xpath);
                return string.Join(" ", exp.evaluate(exp.createDynamicContext()).Select(i => i.getStringValue()));
            }
            // functions is keyed by name and then arity. (1) picks the one-argument f and (2)
            // calls it, giving 2 + 5 = 7.
            Assert.Equal("7 5", Eval("let $r := load-xquery-module('http://m', map { 'content': 'module namespace m = \"http://m\"; "
                + "declare variable $m:x external; declare function m:f($a) { $a + $m:x };', 'variables': map { QName('http://m', 'x'): 5 } })"
                + " return ($r?functions(QName('http://m', 'f'))(1)(2), $r?variables(QName('http://m', 'x')))"));
            // Neither content nor a location is given, so no module can be loaded.
            Assert.Equal("FOQM0002", Code(() => Eval("load-xquery-module('http://none', map { })")));
            // The supplied content has a syntax error.
            Assert.Equal("FOQM0003", Code(() => Eval("load-xquery-module('http://m', map { 'content': 'module namespace m = \"http://m\"; 1 +' })")));
        }

        [Fact]
        public void StringConstructors()
        {
            // An empty string constructor yields the empty string.
            Assert.Equal("a|", Run("``[a]`` || '|' || ``[]``"));
        }

        [Fact]
        public void ConstructionErrorsHaveQueryCodes()
        {
            Assert.Equal("XQDY0025", Code(() => Run("element e {attribute a {1}, attribute a {2}}")));
            Assert.Equal("XQTY0024", Code(() => Run("<e>{<c/>, attribute a {1}}</e>")));
            Assert.Equal("XQDY0054", Code(() => Run("declare variable $a := $b + 1; declare variable $b := $a; $a")));
        }

        [Fact]
        public void CopyNamespacesDeclaration()
        {
            // no-preserve drops the z binding from the copy of x.
            Assert.Equal("<w><x/></w>", Run("declare copy-namespaces no-preserve, inherit; <w>{<x xmlns:z='urn:z'/>}</w>"));
            // no-inherit keeps x from taking w's y binding, leaving only xml.
            Assert.Equal("xml", Run("declare copy-namespaces preserve, no-inherit; in-scope-prefixes(<w xmlns:y='urn:y'>{<x/>}</w>/x)"));
            // With inherit, the copy of a takes o from its new parent as well as keeping its own
            // u.
            Assert.Equal("o u xml", Run("declare copy-namespaces preserve, inherit; let $a := <a xmlns:u='urn:u'/> return sort(in-scope-prefixes(<o xmlns:o='urn:o'>{$a}</o>/a))"));
        }

        [Fact]
        public void LoadXqueryModuleFromQuery31()
        {
            // A separate configuration, since setting the default static context's resolver would
            // otherwise change the shared Config.
            Configuration config = new Configuration();
            config.getDefaultStaticQueryContext().setModuleURIResolver(new Modules());
            // location-hints reaches the Modules resolver. (1)(5) picks the one-argument add and
            // gives 5 + 10 + 1 = 16.
            Assert.Equal("16", config.newStaticQueryContext().compileQuery("load-xquery-module('http://m', map { 'location-hints': 'm.xq' })"
                + "?functions(QName('http://m', 'add'))(1)(5)").evaluate(new DynamicQueryContext(config)).Single().getStringValue());
        }

        [Fact]
        public void UpdatingQueryRefusedWithoutLicence()
        {
            StaticQueryContext sqc = Config.newStaticQueryContext();
            // The base Configuration refuses an updating query with a LicenseException at compile
            // time.
            sqc.setUpdatingEnabled(true);
            Assert.Contains("(XQuery Update) requires a licensed edition", Assert.Throws<LicenseException>(() => sqc.compileQuery("delete node /a")).Message);
        }
    }
}
