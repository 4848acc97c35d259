using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Static
{
    public class ExpressionTypeCheckTest
    {
        /// <summary>A mapping like "select ! action": the action is evaluated with each selected item as focus.</summary>
        private class Mapping : Expression
        {
            private readonly Operand select, action;

            public Mapping(Expression s, Expression a)
            {
                select = new Operand(this, s, OperandRole.FOCUS_CONTROLLING_SELECT);
                action = new Operand(this, a, OperandRole.FOCUS_CONTROLLED_ACTION);
            }

            public Expression getAction() => action.getChildExpression();

            public override IEnumerable<Operand> operands() => operandList(select, action);

            public override ItemType getItemType() => getAction().getItemType();

            protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

            public override Expression copy(RebindingMap rebindings) => new Mapping(select.getChildExpression().copy(rebindings), getAction().copy(rebindings));
        }

        [Fact]
        public void OperandsWithANewFocusSeeTheItemsOfTheFocusSettingOperand()
        {
            Configuration config = new Configuration();
            ExpressionVisitor visitor = new ExpressionVisitor(config);
            Mapping m = new Mapping(new ContextItemExpression(), new ContextItemExpression());
            Assert.Same(m, m.typeCheck(visitor, config.makeContextItemStaticInfo(BuiltInAtomicType.DATE)));
            Assert.Equal(BuiltInAtomicType.DATE, m.getAction().getItemType());
            Assert.Equal("xs:date*", m.getStaticType().ToString());

            Mapping outer = new Mapping(Literal.makeLiteral(new StringValue("s")), new ContextItemExpression());
            outer.typeCheck(visitor, config.makeContextItemStaticInfo(BuiltInAtomicType.DATE));
            Assert.Equal(BuiltInAtomicType.STRING, outer.getAction().getItemType());

            XPathException e = Assert.Throws<XPathException>(() =>
                new Mapping(new ContextItemExpression(), Literal.makeEmptySequence()).typeCheck(visitor, config.makeContextItemStaticInfo(ErrorType.getInstance())));
            Assert.Equal("XPDY0002", e.getErrorCodeQName().getLocalPart());
        }
    }
}
