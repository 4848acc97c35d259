using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class BooleanExpressionTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        /// <summary>
        /// Raises FOAR0001 (1 idiv 0) if evaluated. A passing result shows the right operand was
        /// skipped.
        /// </summary>
        private static Expression Failing() =>
            new ArithmeticExpression(Literal.makeLiteral(new Int64Value(1)), OperatorSymbol.IDIV, Literal.makeLiteral(new Int64Value(0)));

        [Fact]
        public void AndOrShortCircuitOnEffectiveBooleanValues()
        {
            // An empty sequence is false, so and skips the right operand. A non-empty string is
            // true, so or skips it too.
            Assert.False(new AndExpression(Literal.makeEmptySequence(), Failing()).effectiveBooleanValue(Context));
            Assert.True(new OrExpression(Literal.makeLiteral(new StringValue("x")), Failing()).effectiveBooleanValue(Context));
            // 2 is true, so the failing right operand is evaluated.
            Assert.Throws<XPathException>(() => new AndExpression(Literal.makeLiteral(new Int64Value(2)), Failing()).effectiveBooleanValue(Context));
            // NaN and the empty string are both false.
            Assert.Equal(BooleanValue.FALSE, new OrExpression(Literal.makeLiteral(new DoubleValue(double.NaN)), Literal.makeLiteral(new StringValue(""))).evaluateItem(Context));
            // Two atomic items have no effective boolean value. The left side is evaluated first,
            // so the true right side does not help.
            Assert.Equal("FORG0006", Assert.ThrowsAny<XPathException>(() => new OrExpression(Literal.makeLiteral(SequenceTool.fromItems(new Int64Value(1), new Int64Value(2))),
                Literal.makeLiteral(BooleanValue.TRUE)).effectiveBooleanValue(Context)).getErrorCodeQName().getLocalPart());

            Expression a = Literal.makeLiteral(BooleanValue.TRUE), b = Literal.makeLiteral(BooleanValue.FALSE), c = Literal.makeLiteral(new Int64Value(1));
            List<Expression> terms = new List<Expression>();
            // Nested ands are flattened to a, b and the or; the or is kept whole as the third
            // term.
            BooleanExpression.listAndComponents(new AndExpression(new AndExpression(a, b), new OrExpression(c, a)), terms);
            Assert.Equal(3, terms.Count);
            Assert.Same(a, terms[0]);
            Assert.IsType<OrExpression>(terms[2]);
        }
    }
}
