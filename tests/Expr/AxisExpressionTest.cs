using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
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
            // itemAt uses a zero-based index, so this is the fourth b in document order.
            NodeInfo b5 = (NodeInfo)SequenceExtent.from(Step(AxisInfo.DESCENDANT, "b").iterate(Context(r))).itemAt(3);
            // Ancestor is a reverse axis, so the nearest ancestor comes first.
            Assert.Equal("x5 a45 r12345", Show(new AxisExpression(AxisInfo.ANCESTOR, NodeKindType.ELEMENT).iterate(Context(b5))));
            AxisExpression b = Step(AxisInfo.DESCENDANT, "b");
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_MORE, b.getCardinality());
            Assert.True(b.hasSpecialProperty(StaticProperty.ORDERED_NODESET));
            // A null node test still reports reverse document order for the ancestor axis.
            Assert.True(new AxisExpression(AxisInfo.ANCESTOR, null).hasSpecialProperty(StaticProperty.REVERSE_DOCUMENT_ORDER));
        }

        [Fact]
        public void ContextMustBeAPresentNode()
        {
            AxisExpression step = Step(AxisInfo.CHILD, "a");
            // An atomic context item gives XPTY0020; an absent one gives XPDY0002.
            Assert.Equal("XPTY0020", Assert.Throws<XPathException>(() => step.iterate(Context(new Int64Value(3)))).getErrorCodeQName().getLocalPart());
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => step.iterate(Context(null))).getErrorCodeQName().getLocalPart());
        }
    
        [Fact]
        public void TypeCheckUsesTheStaticContextItemType()
        {
            ExpressionVisitor visitor = new ExpressionVisitor(Config);
            ContextItemStaticInfo atomic = new ContextItemStaticInfo(BuiltInAtomicType.STRING);
            // The static context item type xs:string makes the same check fail at compile time, as
            // a static error.
            XPathException e = Assert.Throws<XPathException>(() => Step(AxisInfo.CHILD, "a").typeCheck(visitor, atomic));
            Assert.True(e.isStaticError());
            Assert.Equal("XPTY0020", e.getErrorCodeQName().getLocalPart());
            // ErrorType as the context type means no context item, so XPDY0002.
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => Step(AxisInfo.CHILD, "a")
                .typeCheck(visitor, new ContextItemStaticInfo(ErrorType.getInstance()))).getErrorCodeQName().getLocalPart());
            ContextItemStaticInfo doc = new ContextItemStaticInfo(NodeKindType.DOCUMENT);
            // A document node has no parent, so the step is known to be empty.
            Assert.True(new AxisExpression(AxisInfo.PARENT, null).typeCheck(visitor, doc).isVacuousExpression());
            // a relative path from a document node can be made absolute
            SlashExpression path = new SlashExpression(Step(AxisInfo.CHILD, "r"), Step(AxisInfo.CHILD, "a"));
            // typeCheck returns the same instance; only after checking against a document context
            // does tryToMakeAbsolute prepend the root step.
            Assert.Same(path, path.typeCheck(visitor, doc));
            Assert.Equal("(/)", path.tryToMakeAbsolute().getFirstStep().toShortString());
            // Without that type check, the path cannot be made absolute.
            Assert.Null(new SlashExpression(Step(AxisInfo.CHILD, "r"), Step(AxisInfo.CHILD, "a")).tryToMakeAbsolute());
        }
    }
}
