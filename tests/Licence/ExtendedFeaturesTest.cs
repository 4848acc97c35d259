using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Saxon.Api;
using Saxon.Eej.ee.optim;
using Saxon.Eej.serialize;
using Saxon.Eej.xsltextn.instruct;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Xunit;
using static Saxon.Tests.Licence.Behind;
using static Saxon.Tests.Serialize.XMLEmitterTest;
using Compilation = Saxon.Hej.style.Compilation;
using PreparedStylesheet = Saxon.Hej.PreparedStylesheet;

namespace Saxon.Tests.Licence
{
    /// <summary>Extension instructions, serialization extras, the optimizer, multithreading and collations of the licensed edition.</summary>
    public class ExtendedFeaturesTest
    {
        /// <summary>
        /// Wraps the body as template main in a 4.0 stylesheet that declares saxon as an extension
        /// prefix, so saxon:while is compiled as an instruction and not copied as a literal result
        /// element.
        /// </summary>
        private static string RunLicensed(Processor p, string body) => RunMain(p, p.NewXsltCompiler().Compile(new MemoryStream(Encoding.UTF8.GetBytes(
            "<xsl:stylesheet version='4.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:saxon='http://saxon.sf.net/' extension-element-prefixes='saxon'>" +
            "<xsl:template name='main'>" + body + "</xsl:template></xsl:stylesheet>")), new Uri("file:///s.xsl")));

        /// <summary>
        /// Runs the initial template main with no XML declaration, so the expected strings hold the
        /// result alone.
        /// </summary>
        private static string RunMain(Processor p, XsltExecutable exec)
        {
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            XsltTransformer t = exec.Load();
            t.InitialTemplate = new QName("", "main");
            t.Run(s);
            return sw.ToString();
        }

        [Fact]
        public void WithoutLicenceExtensionsAreRefusedOrFallBack()
        {
            // An empty directory as the licence directory leaves the licensed processor with no
            // licence. The variable is process-wide, so finally clears it and removes the
            // directory.
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                Processor p = new Processor(true);
                // With no licence, each instruction that has xsl:fallback runs its fallback.
                // saxon:threads does not stop the for-each, which still gives 123.
                Assert.Equal("w a 123", RunLicensed(p, "<saxon:while test='true()'><xsl:fallback>w </xsl:fallback></saxon:while>" +
                    "<xsl:array select='1'><xsl:fallback>a </xsl:fallback></xsl:array><xsl:for-each select='1 to 3' saxon:threads='4'><xsl:value-of select='.'/></xsl:for-each>"));
                // Without a fallback, the refusal surfaces as a compile error that names the
                // instruction.
                Assert.Contains("saxon:while", Assert.Throws<SaxonApiException>(() => RunLicensed(p, "<saxon:while test='false()'/>")).Message);
                Assert.Contains("array", Assert.Throws<SaxonApiException>(() => RunLicensed(p, "<xsl:array select='1'/>")).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WhileDoAndAssignRunFromTheirInstructions()
        {
            // saxon:while, saxon:do and saxon:assign check the licence when validated, so the test starts from the instructions they compile to
            PreparedStylesheet pss = Compile("<xsl:variable name='n' select='0' saxon:assignable='yes'/>" +
                "<xsl:template name='main'><xsl:sequence select='$n lt 3'/><xsl:sequence select='$n + 1'/><xsl:value-of select='$n'/></xsl:template>", 30);
            NamedTemplate main = pss.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main"));
            // The operands of main in source order: c[0] is $n lt 3, c[1] is $n + 1 and c[2] is
            // the value-of of $n.
            Expression[] c = main.getBody().operands().Select(op => op.getChildExpression()).ToArray();
            // Unwraps comparison, atomizer and variable reference to reach the assignable global.
            // The casts follow the shape the compiler gives $n lt 3 and fail if that shape
            // changes.
            GlobalVariable n = (GlobalVariable)((VariableReference)((Atomizer)((ValueComparison)c[0]).getLhsExpression()).getBaseExpression()).getBinding();
            // Each place in the new tree gets its own copy, so no node is shared between two
            // parents.
            Expression Copy(Expression e) => e.copy(new RebindingMap());
            Expression Increment()
            {
                Assign a = new Assign(Copy(c[1]));
                // Binds the assignment to the global n.
                a.fixup(n);
                return a;
            }
            // While prints 0, 1 and 2, raising n to 3. The do block raises n to 4, but saxon:do
            // drops its own output, so only the last value-of adds 4, giving 0124.
            Expression body = new Block(new Expression[] { new While(c[0], new Block(new[] { Copy(c[2]), Increment() })),
                new DoInstr(new Block(new[] { Increment(), Copy(c[2]) })), Copy(c[2]) });
            // The new block takes the static context of the body it replaces.
            body.setRetainedStaticContext(main.getBody().getRetainedStaticContext());
            main.setBody(body);
            Assert.Equal("0124", Run(pss));
            // With the saxon prefix declared, saxon:while meets its licence check while the
            // stylesheet compiles.
            Assert.Throws<LicenseException>(() => Compile("<xsl:template name='main' extension-element-prefixes='saxon'><saxon:while test='false()'/></xsl:template>", 30));
            // Without extension-element-prefixes, the element is a literal result element and is
            // copied with its attribute.
            Assert.Equal("<saxon:while xmlns:saxon=\"http://saxon.sf.net/\" test=\"false()\"/>", Run(Compile("<xsl:template name='main'><saxon:while test='false()'/></xsl:template>", 30)));
        }

        [Fact]
        public void ArrayAndRecordInstructions()
        {
            // $a has members (1,10), (2,20) and (3,30), so it has size 3 and $a(2) is 2 20.
            // xsl:array-member makes (1,2) a single member, and the sequence 3 becomes a second
            // one.
            Assert.Equal("3 2 20 2 1 2 3 | 1 x 3", Run(Compile("<xsl:template name='main'>" +
                "<xsl:variable name='a' as='array(*)'><xsl:array for-each='1 to 3' select='., . * 10'/></xsl:variable>" +
                "<xsl:variable name='b' as='array(*)'><xsl:array><xsl:array-member select='1, 2'/><xsl:sequence select='3'/></xsl:array></xsl:variable>" +
                "<xsl:variable name='r' as='map(*)'><xsl:record a='1' b=\"'x'\"><xsl:map-entry key=\"'c'\" select='3'/></xsl:record></xsl:variable>" +
                "<xsl:value-of select=\"array:size($a), $a(2), array:size($b), $b(1), $b(2), '|', $r?a, $r?b, $r?c\"/></xsl:template>")));
        }

        [Fact]
        public void BinaryMethodsAndAttributeOrder()
        {
            // the PE serializer factory checks the licence before it makes these, so the test starts from the emitters and the sorter
            MemoryStream bytes = new MemoryStream();
            // Both emitters write into one stream, so the asserted text is the Base64 output
            // followed by the hex output. The space and the mixed case show that both are
            // accepted.
            foreach (var (emitter, encoded) in new (Saxon.Hej.serialize.Emitter, string)[] {
                (new Base64BinaryEmitter(new StreamResult(bytes), Config.makePipelineConfiguration()), "SGVs bG8="),
                (new HexBinaryEmitter(new StreamResult(bytes), Config.makePipelineConfiguration()), "2c4A6f") })
            {
                emitter.open();
                start(emitter, "b");
                text(emitter, encoded);
                emitter.endElement();
                emitter.close();
            }
            Assert.Equal("Hello,Jo", Encoding.ASCII.GetString(bytes.ToArray()));
            Properties order = new Properties();
            // c goes first and a goes last. The rest, given as d then b, come out as b then d.
            order.setProperty("{http://saxon.sf.net/}attribute-order", "c * a");
            Assert.Equal("<e c=\"3\" b=\"2\" d=\"4\" a=\"1\"/>", serialize("omit-xml-declaration=yes", r =>
            {
                AttributeSorter sorter = new AttributeSorter(r);
                sorter.setOutputProperties(order);
                start(sorter, "e", "a", "1", "d", "4", "b", "2", "c", "3");
                sorter.endElement();
            }));
        }

        [Fact]
        public void SaxonSerializationParametersMeetTheFactoryChecks()
        {
            string main = "<xsl:template name='main'><xsl:comment>c</xsl:comment><e b='2' a='1'/></xsl:template>";
            // The Saxon parameter is refused at compile time, and the message names it in
            // {uri}local form.
            Assert.Contains("{http://saxon.sf.net/}indent-spaces", Assert.Throws<LicenseException>(() => Compile("<xsl:output saxon:indent-spaces='2'/>" + main)).Message);
            // The xquery method itself compiles; the factory refuses it only when asked for a
            // receiver.
            PreparedStylesheet xquery = Compile("<xsl:output method='saxon:xquery'/>" + main);
            Assert.Contains("custom serialization", Assert.Throws<LicenseException>(() => Config.getSerializerFactory().getReceiver(new StreamResult(new StringWriter()),
                xquery.getDeclaredSerializationProperties(), Config.makePipelineConfiguration())).Message);
            // behind the checks: the parameters as they pass them
            StringWriter sw = new StringWriter();
            // canonical=yes sorts the attributes and writes the empty element as a start and end
            // tag pair. The newline parameter sets the line break after the comment.
            Saxon.Hej.serialize.SerializationProperties sp = new Saxon.Hej.serialize.SerializationProperties();
            sp.setProperty("canonical", "yes");
            sp.setProperty("{http://saxon.sf.net/}newline", "\r\n");
            ((XsltController)xquery.newController()).callTemplate(xquery.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main")),
                Config.getSerializerFactory().getReceiver(new StreamResult(sw), sp, Config.makePipelineConfiguration()));
            Assert.Equal("<!--c-->\r\n<e a=\"1\" b=\"2\"></e>", sw.ToString());
        }

        [Fact]
        public void ForEachWithThreadsGivesTheSameResult()
        {
            // {0} takes the saxon:threads attribute, and the braces of the attribute value
            // template are doubled for string.Format. The sort makes the expected order,
            // position() and last() depend on the whole input.
            string forEach = "<xsl:template name='main'><xsl:for-each select='1 to 30'{0}><xsl:sort select='. mod 4'/><i n='{{., position(), last()}}'/></xsl:for-each></xsl:template>";
            PreparedStylesheet threaded = Compile(string.Format(forEach, " saxon:threads='4'"), 30);
            // Confirms the threaded form was chosen; otherwise the comparison below would test
            // nothing.
            Assert.IsType<Saxon.Eej.ee.parallel.MultithreadedForEach>(threaded.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main")).getBody());
            Assert.Equal(Run(Compile(string.Format(forEach, ""), 30)), Run(threaded));
        }

        [Fact]
        public void ScheduleActionRunsItsTemplate()
        {
            // The output of the scheduled template comes before the b element that follows it.
            Assert.Equal("<a/><b/>", Run(Compile("<xsl:template name='main' xmlns:ixsl='http://weldelia.com/ns/interactiveXSLT' extension-element-prefixes='ixsl'>" +
                "<ixsl:schedule-action wait='0'><xsl:call-template name='t'/></ixsl:schedule-action><b/></xsl:template><xsl:template name='t'><a/></xsl:template>", 30)));
        }

        /// <summary>Asks OptimizerEE to turn the first path it can into a key lookup.</summary>
        /// <summary>The expressions of the compiled template named main.</summary>
        private static List<Expression> MainTree(PreparedStylesheet pss)
        {
            List<Expression> tree = new List<Expression>();
            ExpressionTool.processExpressionTree(pss.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main")).getBody(), null, (e, _) => { tree.Add(e); return false; });
            return tree;
        }

        [Fact]
        public void IndexedFilterGivesTheUnoptimisedResult()
        {
            // The ids are a (v 1), b (v 2) nested in g, a (v 3) also in g, and a last item with no
            // id (v 4).
            string doc = "<xsl:document><d><item id='a' v='1'/><g><item id='b' v='2'/><item id='a' v='3'/></g><item v='4'/></d></xsl:document>";
            string body = "<xsl:variable name='gd' as='document-node()'>" + doc + "</xsl:variable><xsl:variable name='g' select='$gd//item'/>" +
                "<xsl:template name='main'><xsl:variable name='d' as='document-node()'>" + doc + "</xsl:variable>" +
                "<xsl:variable name='all' select='$d//item'/><xsl:for-each select=\"'b', 'a', 'z', 'b'\"><xsl:variable name='x' select='.'/>" +
                "<i><xsl:value-of select='$d//item[@id = $x]/@v, $all[@id = $x]/@v, $g[@id = $x]/@v, $d//item[@v = 3]/@id'/></i></xsl:for-each></xsl:template>";
            PreparedStylesheet pss = Compile(body);
            // The filter on $d//item becomes a key call, and the filters on $all and $g become the
            // two indexed filters.
            Assert.Contains(MainTree(pss), e => e.ToString().StartsWith("fn:key("));
            Assert.Equal(2, MainTree(pss).Count(e => e is IndexedFilterExpression));
            // For 'b' each of the three filters gives 2. For 'a' each gives 1 3, and for 'z' none
            // gives anything; the last term always gives a.
            Assert.Equal("<i>2 2 2 a</i><i>1 3 1 3 1 3 a</i><i>a</i><i>2 2 2 a</i>", Run(pss));
            // OptimizerOptions(0) turns the rewrites off, so this checks them against plain
            // evaluation.
            Assert.Equal(Run(pss), Run(Compile(body, options: new OptimizerOptions(0))));
        }

        [Fact]
        public void IndexedFilterOnNodesKeepsOrderAndComparesUntypedAsDouble()
        {
            // Item 3 is written 3e0, so only a numeric comparison finds it; @a is 4.
            string doc = "<d a='4'>" + string.Concat(Enumerable.Range(1, 10).Select(i => "<item n='" + (i == 3 ? "3e0" : i.ToString()) + "'/>")) + "</d>";
            PreparedStylesheet pss = Compile("<xsl:variable name='gd'>" + doc + "</xsl:variable><xsl:variable name='g' select='$gd//item'/><xsl:template name='main'>" +
                "<xsl:variable name='d'>" + doc + "</xsl:variable><xsl:variable name='items' select='$d//item'/><xsl:variable name='nums' select='1 to 20'/>" +
                "<xsl:for-each select='1 to 2'><xsl:value-of select=\"count($items[@n = 3]), count($g[@n = 3]), $nums[. = $d/d/@a], $nums[. = (15, 2, 9)], '|'\"/></xsl:for-each></xsl:template>");
            Assert.Equal(3, MainTree(pss).Count(e => e is IndexedFilterExpression));
            // 3e0 equals 3 as a double, so each count is 1. The indexed filter keeps the order of
            // $nums: 2 9 15, not 15 2 9. Both passes of the loop must agree.
            Assert.Equal("1 1 4 2 9 15 |1 1 4 2 9 15 |", Run(pss));
        }

        [Fact]
        public void IndexedFilterComparesAnUntypedValueWithNumbersAsDouble()
        {
            // The untyped 1.0, read as a double, matches the integer 1 and not 3.0, so the count
            // is 1 on both passes.
            Assert.Equal("1;1;", Run(Compile("<xsl:variable name='nums' select='(1 to 10), 3.0'/><xsl:variable name='u' select=\"parse-xml('&lt;a n=&quot;1.0&quot;/>')/a/@n\"/>" +
                "<xsl:template name='main'><xsl:for-each select='1 to 2'><xsl:value-of select='count($nums[. = $u])'/>;</xsl:for-each></xsl:template>")));
        }

        [Fact]
        public void OneZeroComparisonsAreNotRewrittenAsTwoZeroOnes()
        {
            Assert.Equal("false", Run(Compile("<xsl:template name='main'><xsl:param name='n' select='5'/><xsl:value-of select=\"$n = '1' or $n = '2' or $n = '3'\"/></xsl:template>", 10)));
        }

        [Fact]
        public void OptimizerRewritesGiveTheUnoptimisedResult()
        {
            string body = "<xsl:function name='f:sq' xmlns:f='f'><xsl:param name='n'/><xsl:sequence select='$n * $n'/></xsl:function><xsl:template name='main'>" +
                "<xsl:variable name='d' as='document-node()'><xsl:document><d><item id='a'/><g><item id='b'/><item id='c'/></g><item id='e'/><item id='q'/></d></xsl:document></xsl:variable>" +
                "<xsl:for-each select='$d//item'><xsl:variable name='x' as='xs:string' select='string(@id)' xmlns:xs='http://www.w3.org/2001/XMLSchema'/><i><xsl:number select='.' level='any'/>" +
                "<xsl:choose><xsl:when test=\"@id eq 'a'\">A</xsl:when><xsl:when test=\"@id eq 'b'\">B</xsl:when><xsl:when test=\"@id eq 'c'\">C</xsl:when><xsl:when test=\"@id eq 'e'\">E</xsl:when><xsl:otherwise>O</xsl:otherwise></xsl:choose>" +
                "<xsl:value-of xmlns:f='f' select=\"f:sq(position()), $x eq 'p' or $x eq 'q' or $x eq 'b', count(../item) eq 2, string-length($x) eq 0, $d//item[@id ne 'a'][1]/@id, for $y in $d//g/item return ($y/@id eq 'b' or $y/@id eq 'c' or $y/@id eq 'x')\"/></i></xsl:for-each></xsl:template>";
            PreparedStylesheet pss = Compile(body);
            List<Expression> tree = MainTree(pss);
            // The xsl:choose on @id becomes a switch, and the chain of eq tests joined by or
            // becomes one general equality. xsl:number becomes an accumulator, and f:sq is
            // inlined.
            Assert.Contains(tree, e => e is SwitchExpression);
            Assert.Contains(tree, e => e is GeneralEqualityEE);
            Assert.Contains(tree, e => e.ToString().StartsWith("fn:accumulator-before("));
            Assert.DoesNotContain(tree, e => e is UserFunctionCall);
            // Item b is at position 2, so f:sq gives 4. Only b and c sit in g, so count(../item)
            // eq 2 holds just for them.
            Assert.Equal("<i>1A1 false false false b e true true</i><i>2B4 true true false b e true true</i><i>3C9 false true false b e true true</i><i>4E16 false false false b e true true</i><i>5O25 true false false b e true true</i>", Run(pss));
            Assert.Equal(Run(pss), Run(Compile(body, options: new OptimizerOptions(0))));
        }

        [Fact]
        public void NumberGlobalAndLiteralRewritesAreReached()
        {
            string body = "<xsl:variable name='gd'><d><item n='1'/><item n='2'/><item n='3'/></d></xsl:variable><xsl:template name='main'>" +
                "<xsl:variable name='d'><d><item n='1'/><item n='12'/><item n='3'/></d></xsl:variable><xsl:for-each select='$d//item'><xsl:number level='any'/>:" +
                "<xsl:value-of select='count($gd//item[@n > 1]), @n = (1, 2, 3, 4, 5, 6, 7, 8, 9, 10), count(../none) gt -0.5'/>;</xsl:for-each></xsl:template>";
            PreparedStylesheet pss = Compile(body);
            List<Expression> tree = MainTree(pss);
            // Level-any xsl:number becomes an accumulator. The count over the global document
            // moves into a generated global, and the literal list becomes a map.
            Assert.Contains(tree, e => e.ToString().StartsWith("fn:accumulator-before("));
            Assert.Contains(tree, e => e is GlobalVariableReference r && r.getVariableName().getNamespaceUri().Equals(NamespaceUri.SAXON_GENERATED_VARIABLE));
            Assert.Contains(tree, e => e is Literal l && l.getGroundedValue() is Saxon.Hej.ma.map.MapItem);
            Assert.DoesNotContain(tree, e => e is ValueComparison);
            // 12 is not in the list, hence false for the second item. count(...) gt -0.5 always
            // holds, but its comparison node must be gone.
            Assert.Equal("1:2 true true;2:2 false true;3:2 true true;", Run(pss));
            Assert.Equal(Run(pss), Run(Compile(body, options: new OptimizerOptions(0))));
        }

        [Fact]
        public void IcuCollationUriSortsByItsParameters()
        {
            // lang=sv puts å and ö after z, and numeric=yes puts a9 before a10. At primary
            // strength, b and B compare equal; at tertiary strength they differ, giving -1.
            string uca = "http://www.w3.org/2013/collation/UCA?lang=sv;strength=primary;numeric=yes";
            XPathExpression e = new XPathEvaluator(Config).createExpression(
                $"string-join(sort(('ö', 'z', 'a10', 'a9', 'å', 'B'), '{uca}'), ' '), compare('b', 'B', '{uca}'), compare('b', 'B', '{uca.Replace("primary", "tertiary")}')");
            Assert.Equal("a9 a10 B z å ö|0|-1", string.Join("|", e.evaluate(e.createDynamicContext()).Select(i => i.getStringValue())));
        }

        [Fact]
        public void ExportedSchemaAwarePackageKeepsValidationAndType()
        {
            Saxon.Eej.ee.schema.PreparedSchema schema = (Saxon.Eej.ee.schema.PreparedSchema)Saxon.Tests.Functions.Behind.MakeSmallSchema(Config);
            schema.addSchemaDocument(NamespaceUri.NULL, "file:///s.scm");
            Compilation compiled = CompilePackage("<xsl:import-schema/><xsl:param name='m' select=\"'m'\"/><xsl:template name='main'><xsl:variable name='e' as='element()*'>" +
                "<xsl:element name='n' validation='strict'>5</xsl:element><xsl:element name='{$m}' type='small'>7</xsl:element></xsl:variable><xsl:variable name='t'><xsl:sequence select='$e'/></xsl:variable>" +
                "<xsl:value-of select='($e, $t/*) ! (. instance of element(*, small))'/></xsl:template>", 30, schema: schema);
            string dir = Directory.CreateTempSubdirectory().FullName, path = Path.Combine(dir, "s.sef");
            // a stylesheet that imports a schema is schema-aware: its export writes the schema, which the schema serializer's licence check refuses
            Assert.Contains("A license is needed to use schema processing", Assert.Throws<System.Reflection.TargetInvocationException>(() => Export(compiled.getPackageData(), path)).InnerException.Message);
            // Clearing the flag lets the export go ahead without writing the schema.
            compiled.getPackageData().setSchemaAware(false);
            Export(compiled.getPackageData(), path);
            // the schema as the package element of a schema-aware export carries it
            File.WriteAllText(path, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(path), "(<package [^>]*)>", "$1 schemaAware='1'>" + Saxon.Tests.Functions.Behind.SmallScm));
            Processor p = new Processor(true);
            // The four values cover the two elements and their copies in $t, so each copy must
            // keep its type annotation.
            Assert.Equal("true true true true", RunMain(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(path))));
            Directory.Delete(dir, true);
        }
    }
}
