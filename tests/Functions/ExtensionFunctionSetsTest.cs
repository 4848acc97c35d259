using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    /// <summary>saxon:deep-equal with flags (behind the licence check), the EXSLT common functions, the CTRL function property, the use-when and Javascript libraries.</summary>
    public class ExtensionFunctionSetsTest
    {
        /// <summary>
        /// This is the Clark-notation prefix, so calls need no namespace declaration.
        /// </summary>
        private const string S = "Q{http://saxon.sf.net/}";

        [Fact]
        public void SaxonDeepEqualFlagsSetTheComparisonOptions()
        {
            // With no flags, comments and processing instructions are ignored. 'w' also ignores
            // whitespace-only text, 'c' makes comments count, and 'i' makes in-scope namespaces
            // count.
            Assert.Equal("true|true|false|true|true|false", Behind.X(
                $"let $a := parse-xml('<a><!--c--><?p x?> <b/></a>'), $b := parse-xml('<a><b/></a>') return (" +
                $"{S}deep-equal($a, parse-xml('<a> <b/></a>'), (), ''), {S}deep-equal($a, $b, (), 'w'), {S}deep-equal($a, $b, (), 'cw'), " +
                $"{S}deep-equal($a, parse-xml('<a><!--c--> <b/></a>'), (), 'c'), " +
                $"{S}deep-equal('A', 'a', 'http://www.w3.org/2013/collation/UCA?strength=primary', ''), " +
                $"{S}deep-equal(parse-xml('<a xmlns:p=\"urn:p\"/>'), parse-xml('<a/>'), (), 'i'))", true, 31));
            // An unknown flag letter is rejected with SXDE0001.
            Assert.Equal("SXDE0001", Behind.Err($"{S}deep-equal(1, 1, (), 'z')", true, 31));
        }

        [Fact]
        public void ExsltObjectTypeAndNodeSet()
        {
            // A date and a map both report "external", and the empty sequence reports node-set.
            // node-set returns the node itself, whose string value is "x".
            Assert.Equal("string|number|boolean|node-set|external|external|node-set|x", Behind.X(
                "for $v in ('a', 1.5, true(), parse-xml('<b/>'), xs:date('2000-01-01'), map{}) return Q{http://exslt.org/common}object-type($v), Q{http://exslt.org/common}object-type(()), " +
                "Q{http://exslt.org/common}node-set(parse-xml('<b>x</b>')/b)", level: 31));
        }

        /// <summary>
        /// This function records the argument it sees at rewrite time. It returns null so that the
        /// call stays as it is and call() still runs.
        /// </summary>
        private class Probe : SystemFunction
        {
            internal static Expression seen;

            public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
            {
                // The argument is kept in a static field, so only one test may use Probe at a
                // time.
                seen = arguments[0];
                return null;
            }

            public override Sequence call(XPathContext context, Sequence[] arguments) => arguments[0];
        }

        private class ProbeSet : BuiltInFunctionSet
        {
            public ProbeSet()
            {
                // The CTRL property is what puts the rewrite hook before argument optimization.
                register("probe", 1, e => e.populate(() => new Probe(), AnyItemType.INSTANCE, STAR, CTRL).arg(0, AnyItemType.INSTANCE, STAR, null));
            }
        }

        [Fact]
        public void CtrlFunctionRewritesBeforeItsArgumentsAreOptimizedAndIsNotEvaluatedEarly()
        {
            Assert.Equal("3", X("probe(1 + 2)", With(new ProbeSet())));
            // The argument is still the unfolded 1 + 2, so the hook ran before the arguments were
            // optimized.
            Assert.IsType<ArithmeticExpression>(Probe.seen);
            // The unindexed predicate must still select the matching node.
            Assert.Equal("x", Behind.X($"{S}unindexed(parse-xml('<a><b>x</b></a>')//b[. = 'x'])", true, 31));
        }

        [Fact]
        public void UseWhenSeesThe40FunctionsOnlyInXslt40()
        {
            string Run(int version)
            {
                CompilerInfo info = new CompilerInfo(Behind.Config);
                info.setXsltVersion(version);
                // The same stylesheet is compiled at each XSLT version. Only the use-when
                // conditions differ in their outcome.
                Saxon.Hej.PreparedStylesheet pss = Compilation.compileSingletonPackage(Behind.Config, info, new StreamSource(new StringReader(
                    "<xsl:stylesheet version='4.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'>" +
                    "<a xsl:use-when=\"function-available('parse-uri', 1)\"/><b xsl:use-when=\"function-available('concat')\"/></xsl:template></xsl:stylesheet>"), "file:///s.xsl"));
                return Saxon.Tests.Xslt.XsltTestSupport.Transform((c, r) => c.applyTemplates(Saxon.Tests.Xslt.XsltTestSupport.Doc("<d/>"), r), pss.newController());
            }
            // At 40 parse-uri#1 is available, so both elements appear. At 30 only concat is
            // available.
            Assert.Equal("<a/><b/>|<b/>", Run(40) + "|" + Run(30));
        }

        [Fact]
        public void JavascriptCallsBindAsIxslCallsThatOnlyTheBrowserRuns()
        {
            FunctionLibraryList library = new FunctionLibraryList();
            library.addFunctionLibrary(new Saxon.Eej.ee.extfn.js.JSFunctionLibrary());
            library.addFunctionLibrary(Saxon.Eej.ee.extfn.js.IXSLFunctionSet.getInstance());
            // The call binds through the Javascript library, but evaluating it needs ixsl:window,
            // which fails outside the browser.
            Assert.Contains("ixsl:window is available only in SaxonJS", Assert.ThrowsAny<XPathException>(() => X("Q{http://weldelia.com/ns/globalJS}alert('x')", With(library))).Message);
        }
    }
}
