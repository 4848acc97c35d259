using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.LetExpressionTest;

namespace Saxon.Tests.Expr
{
    public class ChooseTest
    {
        [Fact]
        public void ChooseEvaluatesTheActionOfTheFirstTrueConditionOnly()
        {
            Literal f = Literal.makeLiteral(BooleanValue.FALSE), t = Literal.makeLiteral(BooleanValue.TRUE);
            // Conditions pair with actions by position; result "3" shows the third pair was taken.
            Choose ch = new Choose(new Expression[] { f, Ints(0), t, Ints(9) },
                new Expression[] { Ints(1), Ints(2), Ints(3), Ints(4) });
            XPathContextMajor c = ContextFor(ch);
            Assert.Equal("3", Eval(ch, c));
            Assert.Equal("3", ch.evaluateItem(c).getStringValue());
            // A literal true condition guarantees a branch, so exactly one. With no true branch,
            // zero or one.
            Assert.Equal(StaticProperty.EXACTLY_ONE, ch.getCardinality());

            Choose none = new Choose(new Expression[] { f }, new Expression[] { Ints(1) });
            // When no condition holds, the result is empty.
            Assert.Equal("", Eval(none, c));
            Assert.Null(none.evaluateItem(c));
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_ONE, none.getCardinality());
        }

        [Fact]
        public void OnEmptyAndOnNonEmptyContentDependOnWhetherTheRestYieldsASignificantItem()
        {
            Expression[] Children(Expression first) => new Expression[] { first, new OnNonEmptyExpr(Ints(1)), new OnEmptyExpr(Ints(2)) };
            // An empty string counts as no significant content, so on-empty fires (",2"). In the
            // next line, 5 makes on-non-empty fire ("5,1").
            ConditionalBlock vacuous = new ConditionalBlock(Children(new StringLiteral("")));
            XPathContextMajor c = ContextFor(vacuous);
            Assert.Equal(",2", Eval(vacuous, c));
            Assert.Equal("5,1", Eval(new ConditionalBlock(Children(Ints(5))), c));
        }
    }
}
