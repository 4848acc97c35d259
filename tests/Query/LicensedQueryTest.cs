using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Eej.ee.extfn;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.update;
using Saxon.Eej.ee.xtupdate;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Impl.Helpers;
using Saxon.Tests.Licence;
using Xunit;

namespace Saxon.Tests.Query
{
    /// <summary>
    /// saxon:import-query, the query functions, XQuery and XQuery Update: refused without a licence; behind their checks,
    /// driven from the classes they guard, made on an EnterpriseConfiguration as the configuration would once licensed.
    /// </summary>
    public class LicensedQueryTest
    {
        private static readonly EnterpriseConfiguration Config = Behind.Config;

        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:saxon='http://saxon.sf.net/' extension-element-prefixes='saxon'>";

        /// <summary>A schema whose global element m is a nillable xs:integer, in the component model form.</summary>
        private static readonly Saxon.Hej.type.Schema NilSchema = new Saxon.Eej.ee.s9api.XsdCompilerEE(new Saxon.Hej.s9api.Processor(Config)).importComponents(new StreamSource(new StringReader(
            "<scm:schema xmlns:scm='http://ns.weldelia.com/schema-component-model' xsdVersion='1.1'><scm:element id='E1' name='m' global='true' type='#integer' nillable='true'/></scm:schema>"), "file:///m.scm")).getUnderlyingSchema();

        /// <summary>
        /// What the licensed configuration's newExpressionParser and makeXQueryExpression make: the EE parser extension and XQueryExpressionEE.
        /// With a schema, schema-aware as StaticQueryContextEE.setSchemaAware(true) leaves it, the schema imported as the licensed "import schema" sets it.
        /// </summary>
        private static XQueryExpression Compile(string query, bool updating = false, Saxon.Hej.type.Schema schema = null)
        {
            StaticQueryContext sqc = Config.newStaticQueryContext();
            sqc.setUpdatingEnabled(updating);
            typeof(StaticQueryContextEE).GetField("schemaAware", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sqc, schema != null);
            QueryModule module = new QueryModule(sqc);
            if (schema != null)
            {
                module.getPackageData().setImportedSchema("", schema);
            }
            XQueryParser parser = new XQueryParser(module);
            parser.setParserExtension(new XQueryParserExtensionEE(parser, updating, null));
            return new XQueryExpressionEE(parser.makeXQueryExpression(query, module, Config).getExpression(), module, false);
        }

        private static Properties NoDeclaration()
        {
            Properties props = new Properties();
            props.setProperty("omit-xml-declaration", "yes");
            return props;
        }

        private static string Serialize(NodeInfo node)
        {
            StringWriter sw = new StringWriter();
            QueryResult.serialize(node, new StreamResult(sw), NoDeclaration());
            return sw.ToString();
        }

        /// <summary>A document in the linked tree, which updates need.</summary>
        private static NodeInfo Doc(string xml)
        {
            Builder builder = Saxon.Hej.om.TreeModel.LINKED_TREE.makeBuilder(Config.makePipelineConfiguration());
            Sender.send(new Saxon.Hej.pull.PullSource(new DotNetPullProvider(System.Xml.XmlReader.Create(new StringReader(xml), new System.Xml.XmlReaderSettings(), "file:///in.xml"))), builder, null);
            return builder.getCurrentRoot();
        }

        private static string Eval(FunctionLibrary library, string xpath)
        {
            IndependentContext env = new IndependentContext(Config);
            env.setFunctionLibrary(library);
            env.declareNamespace("m", NamespaceUri.of("http://m"));
            env.declareNamespace("saxon", NamespaceUri.SAXON);
            XPathEvaluator xpe = new XPathEvaluator(Config);
            xpe.setStaticContext(env);
            XPathExpression exp = xpe.createExpression(xpath);
            return string.Join(" ", exp.evaluate(exp.createDynamicContext(null)).Select(i => i.getStringValue()));
        }

        [Fact]
        public void WithoutLicenceImportQueryAndQueryFunctionsAreRefused()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                Processor p = new Processor(true);
                Assert.Contains("A license is needed to use saxon:import-query", Assert.Throws<SaxonApiException>(() =>
                    LicenceGateTest.Compile(p, "<saxon:import-query href='m.xq' namespace='http://m'/>")).Message);
                Assert.Contains("A license is needed to use saxon:compile-query#1", Assert.Throws<LicenseException>(() =>
                    LicenceGateTest.Compile(p, "<xsl:template name='main'><xsl:sequence select=\"saxon:query(saxon:compile-query('1'))\"/></xsl:template>")).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Compiles the stylesheet, whose saxon element's own licence check (in validate) refuses it with the message naming refused;
        /// then compiles, behind that check, the first T of the style tree, its attributes prepared as validation would, and runs it on doc.
        /// </summary>
        private static Item RunBehind<T>(string body, string refused, NodeInfo doc, out Compilation c) where T : StyleElement
        {
            Compilation ce = c = Behind.NewCompilation(30);
            Assert.Contains("A license is needed to use " + refused, Assert.Throws<LicenseException>(() =>
                ce.compilePackage(new StreamSource(new StringReader(Head + body + "</xsl:stylesheet>"), "file:///s.xsl"))).Message);
            IEnumerable<NodeInfo> Descendants(NodeInfo n) => n.children().SelectMany(k => Descendants(k).Prepend(k));
            List<StyleElement> all = Descendants(c.getPrincipalStylesheetModule().getRootElement()).OfType<StyleElement>().ToList();
            all.ForEach(e => e.processAttributes());
            T element = all.OfType<T>().First();
            Expression exp = element.compile(c, null);
            exp.setRetainedStaticContext(element.makeRetainedStaticContext());
            XPathContextMajor context = new XsltController(Config, new Executable(Config)).newXPathContext();
            context.setCurrentIterator(new ManualIterator(doc));
            return exp.iterate(context).next();
        }

        [Fact]
        public void ImportQueryMakesTheModuleFunctionsCallableFromTheStylesheet()
        {
            string module = Path.GetTempFileName();
            File.WriteAllText(module, "module namespace m = 'http://m'; declare variable $m:ten := 10;"
                + " declare function m:add($x) { $x + $m:ten + m:one() }; declare %private function m:one() { 1 };");
            try
            {
                // indexing loads the module and declares its functions; the element's own check then refuses it, in validate
                Assert.Equal("16", RunBehind<XSLSequence>("<saxon:import-query href='" + new Uri(module) + "' namespace='http://m'/>"
                    + "<xsl:template name='main' xmlns:m='http://m'><xsl:sequence select='m:add(5)'/></xsl:template>", "saxon:import-query", null, out Compilation c).getStringValue());
                Assert.Equal("XPST0017", Assert.ThrowsAny<XPathException>(() => Eval(c.getPrincipalStylesheetModule().getFunctionLibrary(), "m:one()")).getErrorCodeQName().getLocalPart());
            }
            finally
            {
                File.Delete(module);
            }
        }

        [Fact]
        public void QueryWithPrologFlworAndConstructors()
        {
            StringWriter sw = new StringWriter();
            Compile("declare namespace p = 'http://p'; declare variable $n := 3; declare function local:twice($x) { 2 * $x };"
                + " <p:list n='{$n}'>{ for $i in 1 to $n let $t := local:twice($i) where $t > 2 return <p:i v='{$t}'>{$i}</p:i> }</p:list>")
                .run(new DynamicQueryContext(Config), new StreamResult(sw), NoDeclaration());
            Assert.Equal("<p:list xmlns:p=\"http://p\" n=\"3\"><p:i v=\"4\">2</p:i><p:i v=\"6\">3</p:i></p:list>", sw.ToString());
        }

        [Fact]
        public void QueryFunctionsCompileAndRunQueries()
        {
            FunctionLibraryList library = new FunctionLibraryList();
            library.addFunctionLibrary(VendorFunctionSetEE.getInstance());
            library.addFunctionLibrary(Config.makeStandardFunctionLibrary(31));
            Assert.Equal("42 3", Eval(library, "saxon:query(saxon:compile-query('. * 2'), 21),"
                + " saxon:xquery('declare variable $a external; $a + .')(1, map { QName('', 'a'): 2 })"));
        }

        [Fact]
        public void UpdatingQueryChangesTheDocument()
        {
            NodeInfo doc = Doc("<r><a x='1'>t</a><b/><c><d/></c></r>");
            DynamicQueryContext dqc = new DynamicQueryContext(Config);
            dqc.setContextValue(doc);
            Compile("insert node <n/> as first into /r, delete node /r/b, rename node /r/c as 'k', replace value of node /r/a/@x with '2',"
                + " insert node (copy $a := /r/a modify delete node $a/@x return $a) after /r/a", true).runUpdate(dqc);
            Assert.Equal("<r><n/><a x=\"2\">t</a><a>t</a><k><d/></k></r>", Serialize(doc));
        }

        [Fact]
        public void TransformStartsWithCopyDollarAndChangesOnlyItsCopies()
        {
            NodeInfo doc = Doc("<r><copy><x>1</x></copy><b/></r>");
            DynamicQueryContext dqc = new DynamicQueryContext(Config);
            dqc.setContextValue(doc.iterateChildAxis(null).next());
            Assert.Equal("1", string.Join(",", Compile("copy/x", true).evaluate(dqc).Select(i => i.getStringValue())));
            Assert.Equal("XUDY0014", Assert.Throws<XPathException>(() => Compile("copy $c := <a/> modify delete node /r/b return $c", true).evaluate(dqc))
                .getErrorCodeQName().getLocalPart());
            Assert.Equal("<r><copy><x>1</x></copy><b/></r>", Serialize(doc));
        }

        [Fact]
        public void UpdatingExpressionsOnlyWhereAllowed()
        {
            foreach (string ok in new[] { "if (1) then delete node /r else ()", "for $x in /r let $y := 1 where $y return delete node $x",
                "try { delete node /r } catch * { () }", "declare updating function local:f($d) { delete node $d }; local:f(/r)" })
            {
                Assert.True(Compile(ok, true).isUpdateQuery());
            }
            foreach (string[] bad in new[] {
                new[] { "XUST0001", "let $x := delete node /r return 1" }, new[] { "XUST0001", "(delete node /r, 1)" },
                new[] { "XUST0001", "if (1) then delete node /r else 2" }, new[] { "XUST0001", "delete node (delete node /r)" },
                new[] { "XUST0001", "declare variable $v := delete node /r; 1" }, new[] { "XUST0001", "declare function local:f($d) { delete node $d }; local:f(/r)" },
                new[] { "XUST0002", "declare updating function local:f() { 1 }; local:f()" }, new[] { "XUST0002", "copy $c := /r modify 1 return $c" },
                new[] { "XUST0001", "copy $c := /r modify (let $x := delete node $c return ()) return $c" } })
            {
                Assert.Equal(bad[0], Assert.Throws<XPathException>(() => Compile(bad[1], true)).getErrorCodeQName().getLocalPart());
            }
        }

        private static string Validated(string query) => string.Join(" ", Compile(query, schema: NilSchema).evaluate(new DynamicQueryContext(Config)).Select(i => i.getStringValue()));

        [Fact]
        public void ValidateExpressionInSchemaAwareQuery()
        {
            Assert.Equal("true 5 false", Validated("(validate { <m>4</m> }) instance of element(m, xs:integer), (validate type xs:integer { <x>4</x> }) + 1, (validate lax { <x/> }) instance of element(*, xs:integer)"));
            Assert.Equal("XQDY0027", Assert.ThrowsAny<XPathException>(() => Validated("validate strict { <m>x</m> }")).getErrorCodeQName().getLocalPart());
            Assert.Equal("XQST0075", Assert.Throws<XPathException>(() => Compile("validate { <m/> }")).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void NilledElementOfBuiltInTypeHasEmptyTypedValue()
        {
            Assert.Equal("true true", Validated("let $n := validate { <m xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:nil='true'/> } return (nilled($n), empty(data($n)))"));
        }

        [Fact]
        public void SaxonUpdateChangesACopy()
        {
            NodeInfo doc = Doc("<r><a x='1'>t</a><b/><c><d/></c></r>");
            Assert.Equal("<r><a x=\"2\">t</a><c><d/></c></r>", Serialize((NodeInfo)RunBehind<SaxonUpdate>("<xsl:template match='/'><saxon:update select='r'>"
                + "<saxon:change select='a/@x' to=\"'2'\"/><saxon:delete select='b'/></saxon:update></xsl:template>", "saxon:modify", doc, out _)));
            Assert.Equal("<r><a x=\"1\">t</a><b/><c><d/></c></r>", Serialize(doc));
        }
    }
}
