using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.PathTestTree;

namespace Saxon.Tests.Expr
{
    public class FilterExpressionTest
    {
        private static Literal Num(long n) => Literal.makeLiteral(new Int64Value(n));

        [Fact]
        public void NumericPredicatesTestThePositionOthersTheBooleanValue()
        {
            XPathContext c = Context(Root());
            Expression bs = Step(AxisInfo.DESCENDANT, "b");
            // A numeric predicate selects by position.
            Assert.Equal("b2", Show(new FilterExpression(bs, Num(2)).iterate(c)));
            // a computed number is still a position test
            Assert.Equal("b4", Show(new FilterExpression(bs, FirstItemExpression.makeFirstItemExpression(Num(3))).iterate(c)));
            // 1.5 equals no position, so nothing is selected.
            Assert.Equal("", Show(new FilterExpression(bs, Literal.makeLiteral(new DoubleValue(1.5))).iterate(c)));
            // a node-valued predicate: a[x]
            Assert.Equal("a45", Show(new FilterExpression(Step(AxisInfo.CHILD, "a"), Step(AxisInfo.CHILD, "x")).iterate(c)));
            Literal twoNumbers = Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new List<Item> { new Int64Value(1), new Int64Value(2) }));
            // Two numbers have no effective boolean value.
            Assert.Equal("FORG0006", Assert.Throws<XPathException>(() => Show(new FilterExpression(bs, twoNumbers).iterate(c)))
                .getErrorCodeQName().getLocalPart());
            // Positional only when the predicate is statically numeric.
            Assert.True(new FilterExpression(bs, Num(2)).isFilterIsPositional());
            Assert.False(new FilterExpression(bs, Step(AxisInfo.CHILD, "x")).isFilterIsPositional());
        }

        [Fact]
        public void PositionalShortcutsSelectByPosition()
        {
            XPathContext c = Context(Root());
            Expression bs = Step(AxisInfo.DESCENDANT, "b");
            Assert.Equal("b1", Show(FirstItemExpression.makeFirstItemExpression(bs).iterate(c)));
            Assert.Equal("b5", Show(new LastItemExpression(bs).iterate(c)));
            Assert.Equal("b4", Show(new SubscriptExpression(bs, Num(3)).iterate(c)));
            // A subscript past the end gives an empty result, not an error.
            Assert.Equal("", Show(new SubscriptExpression(bs, Num(9)).iterate(c)));
            // Starts at the third item and runs to the end.
            Assert.Equal("b4 b5", Show(new TailExpression(bs, 3).iterate(c)));
        }
    }
}
