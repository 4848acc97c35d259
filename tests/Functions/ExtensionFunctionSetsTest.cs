using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    /// <summary>saxon:deep-equal with flags (behind the licence check), the EXSLT common functions, and the CTRL function property.</summary>
    public class ExtensionFunctionSetsTest
    {
        private const string S = "Q{http://saxon.sf.net/}";

        [Fact]
        public void SaxonDeepEqualFlagsSetTheComparisonOptions()
        {
            Assert.Equal("true|true|false|true|true|false", Behind.X(
                $"let $a := parse-xml('<a><!--c--><?p x?> <b/></a>'), $b := parse-xml('<a><b/></a>') return (" +
                $"{S}deep-equal($a, parse-xml('<a> <b/></a>'), (), ''), {S}deep-equal($a, $b, (), 'w'), {S}deep-equal($a, $b, (), 'cw'), " +
                $"{S}deep-equal($a, parse-xml('<a><!--c--> <b/></a>'), (), 'c'), " +
                $"{S}deep-equal('A', 'a', 'http://www.w3.org/2013/collation/UCA?strength=primary', ''), " +
                $"{S}deep-equal(parse-xml('<a xmlns:p=\"urn:p\"/>'), parse-xml('<a/>'), (), 'i'))", true, 31));
            Assert.Equal("SXDE0001", Behind.Err($"{S}deep-equal(1, 1, (), 'z')", true, 31));
        }

        [Fact]
        public void ExsltObjectTypeAndNodeSet()
        {
            Assert.Equal("string|number|boolean|node-set|external|external|node-set|x", Behind.X(
                "for $v in ('a', 1.5, true(), parse-xml('<b/>'), xs:date('2000-01-01'), map{}) return Q{http://exslt.org/common}object-type($v), Q{http://exslt.org/common}object-type(()), " +
                "Q{http://exslt.org/common}node-set(parse-xml('<b>x</b>')/b)", level: 31));
        }

        private class Probe : SystemFunction
        {
            internal static Expression seen;

            public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
            {
                seen = arguments[0];
                return null;
            }

            public override Sequence call(XPathContext context, Sequence[] arguments) => arguments[0];
        }

        private class ProbeSet : BuiltInFunctionSet
        {
            public ProbeSet()
            {
                register("probe", 1, e => e.populate(() => new Probe(), AnyItemType.INSTANCE, STAR, CTRL).arg(0, AnyItemType.INSTANCE, STAR, null));
            }
        }

        [Fact]
        public void CtrlFunctionRewritesBeforeItsArgumentsAreOptimizedAndIsNotEvaluatedEarly()
        {
            Assert.Equal("3", X("probe(1 + 2)", With(new ProbeSet())));
            Assert.IsType<ArithmeticExpression>(Probe.seen);
            Assert.Equal("x", Behind.X($"{S}unindexed(parse-xml('<a><b>x</b></a>')//b[. = 'x'])", true, 31));
        }
    }
}
