using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.PathTestTree;

namespace Saxon.Tests.Expr
{
    public class AxisExpressionTest
    {
        [Fact]
        public void AxisStepSelectsMatchingNodesInAxisOrder()
        {
            NodeInfo r = Root();
            Assert.Equal("a12 c3 a45", Show(new AxisExpression(AxisInfo.CHILD, NodeKindType.ELEMENT).iterate(Context(r))));
            NodeInfo b5 = (NodeInfo)SequenceExtent.from(Step(AxisInfo.DESCENDANT, "b").iterate(Context(r))).itemAt(3);
            Assert.Equal("x5 a45 r12345", Show(new AxisExpression(AxisInfo.ANCESTOR, NodeKindType.ELEMENT).iterate(Context(b5))));
            AxisExpression b = Step(AxisInfo.DESCENDANT, "b");
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_MORE, b.getCardinality());
            Assert.True(b.hasSpecialProperty(StaticProperty.ORDERED_NODESET));
            Assert.True(new AxisExpression(AxisInfo.ANCESTOR, null).hasSpecialProperty(StaticProperty.REVERSE_DOCUMENT_ORDER));
        }

        [Fact]
        public void ContextMustBeAPresentNode()
        {
            AxisExpression step = Step(AxisInfo.CHILD, "a");
            Assert.Equal("XPTY0020", Assert.Throws<XPathException>(() => step.iterate(Context(new Int64Value(3)))).getErrorCodeQName().getLocalPart());
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => step.iterate(Context(null))).getErrorCodeQName().getLocalPart());
        }
    }
}
