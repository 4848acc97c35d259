using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.PathTestTree;

namespace Saxon.Tests.Expr
{
    public class VennExpressionTest
    {
        [Fact]
        public void UnionIntersectExceptDeliverDocumentOrder()
        {
            XPathContext c = Context(Root());
            Expression bs = Step(AxisInfo.DESCENDANT, "b");
            // c3 falls between b2 and b4: the union is in document order, not operand order.
            Assert.Equal("b1 b2 c3 b4 b5", Show(new VennExpression(Step(AxisInfo.CHILD, "c"), OperatorSymbol.UNION, bs).iterate(c)));
            // an operand not known to be in order is sorted and deduplicated first
            GroundedValue cb = SequenceExtent.from(new VennExpression(Step(AxisInfo.CHILD, "c"), OperatorSymbol.UNION, bs).iterate(c));
            // cb holds b1 b2 c3 b4 b5, so this is c3, b1, c3: out of order and with a duplicate.
            Literal unordered = Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new List<Item> { cb.itemAt(2), cb.itemAt(0), cb.itemAt(2) }));
            Assert.Equal("a12 b1 c3 a45", Show(new VennExpression(unordered, OperatorSymbol.UNION, Step(AxisInfo.CHILD, "a")).iterate(c)));
            Expression all = new AxisExpression(AxisInfo.DESCENDANT, NodeKindType.ELEMENT);
            // except removes only the a elements themselves; their descendants stay.
            Assert.Equal("b1 b2 c3 b4 x5 b5", Show(new VennExpression(all, OperatorSymbol.EXCEPT, Step(AxisInfo.CHILD, "a")).iterate(c)));
            Expression abs = new SlashExpression(Step(AxisInfo.CHILD, "a"), Step(AxisInfo.CHILD, "b"));
            Assert.Equal("b1 b2 b4", Show(new VennExpression(bs, OperatorSymbol.INTERSECT, abs).iterate(c)));
            Expression firstB = FirstItemExpression.makeFirstItemExpression(bs);
            Assert.Equal("b1", Show(new SingletonIntersectExpression(firstB, OperatorSymbol.INTERSECT, abs).iterate(c)));
            // The last b, b5, is under x, not directly under an a, so it is not in a/b and the
            // result is empty.
            Assert.Equal("", Show(new SingletonIntersectExpression(new LastItemExpression(bs), OperatorSymbol.INTERSECT, abs).iterate(c)));
        }

        [Fact]
        public void OperandsMustBeNodes()
        {
            Expression union = new VennExpression(Step(AxisInfo.CHILD, "c"), OperatorSymbol.UNION, Literal.makeLiteral(new StringValue("s")));
            // The error appears when the result is read, which is why Show runs inside the
            // assertion.
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => Show(union.iterate(Context(Root())))).getErrorCodeQName().getLocalPart());
        }
    }
}
