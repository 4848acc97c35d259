namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>[E1, E2, ...]: an array whose members are the values of the expressions, one member each.</summary>
    public class SquareArrayConstructor : Expression
    {
        private readonly OperandArray operanda;

        public SquareArrayConstructor(IList<Expression> children)
        {
            operanda = new OperandArray(this, children, OperandRole.NAVIGATE);
        }

        public OperandArray getOperanda() => operanda;

        public override IEnumerable<Operand> operands() => operanda;

        public override string getExpressionName() => "arrayBlock";

        public override string getStreamerName() => "ArrayBlock";

        /// <summary>
        /// Member types are not combined, so the static type is array(*) whatever the operands are.
        /// </summary>
        public override ItemType getItemType() => ArrayItemType.ANY_ARRAY_TYPE;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override Item evaluateItem(XPathContext context)
        {
            List<GroundedValue> members = new List<GroundedValue>();
            // Operands are evaluated eagerly and in order. Each one gives exactly one member, even
            // an empty sequence: [(), 1] has two members.
            foreach (Operand o in operanda)
            {
                members.Add(ExpressionTool.eagerEvaluate(o.getChildExpression(), context));
            }
            return new SimpleArrayItem(members);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            List<Expression> children = new List<Expression>();
            foreach (Operand o in operanda)
            {
                children.Add(o.getChildExpression().copy(rebindings));
            }
            SquareArrayConstructor c = new SquareArrayConstructor(children);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
