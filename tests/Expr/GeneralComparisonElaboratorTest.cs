using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class GeneralComparisonElaboratorTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static Literal Lit(params Item[] items) => Literal.makeLiteral(SequenceTool.fromItems(items));

        private static Item I(long n) => new Int64Value(n);

        private static Item U(string s) => new UntypedAtomicValue(StringView.tidy(s));

        /// <summary>
        /// Evaluates through the boolean elaborator rather than effectiveBooleanValue.
        /// </summary>
        private static bool Eval(GeneralComparison gc) => gc.makeElaborator().elaborateForBoolean()(Context);

        [Fact]
        public void ManyToManyIsExistential()
        {
            Assert.True(Eval(new GeneralComparison20(Lit(I(1), I(2), I(3)), OperatorSymbol.EQUALS, Lit(I(5), I(3)))));
            Assert.False(Eval(new GeneralComparison20(Lit(I(1), I(2)), OperatorSymbol.EQUALS, Lit(I(3), I(4)))));
            // NE is true only if some pair differs; every pair here is 1 and 1.
            Assert.False(Eval(new GeneralComparison20(Lit(I(1), I(1)), OperatorSymbol.NE, Lit(I(1), I(1)))));
            Assert.True(Eval(new GeneralComparison20(Lit(I(1), I(1)), OperatorSymbol.NE, Lit(I(1), I(2)))));
            // untypedAtomic against a number compares as xs:double: "10" > 9, though "10" < "9" as strings
            Assert.True(Eval(new GeneralComparison20(Lit(U("10"), U("x")), OperatorSymbol.GT, Lit(new StringValue("z"), I(9)))));
            Assert.False(Eval(new GeneralComparison20(Literal.makeEmptySequence(), OperatorSymbol.EQUALS, Lit(I(1)))));
            // The first pair, 1 and "a", fails even though 2 = 2 would match later.
            XPathException e = Assert.ThrowsAny<XPathException>(() =>
                Eval(new GeneralComparison20(Lit(I(1), I(2)), OperatorSymbol.EQUALS, Lit(new StringValue("a"), I(2)))));
            Assert.Equal("XPTY0004", e.getErrorCodeQName().getLocalPart());
        }
    }
}
