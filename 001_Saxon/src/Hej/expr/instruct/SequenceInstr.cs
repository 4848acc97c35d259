namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>An xsl:sequence instruction kept as an instruction of its own: it yields the value of its select expression.</summary>
    public class SequenceInstr : Instruction
    {
        private readonly Operand selectOp;

        public SequenceInstr(Expression select)
        {
            // The select is evaluated with the same focus as the instruction itself.
            selectOp = new Operand(this, select, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getBaseExpression() => selectOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp);

        public override string getExpressionName() => "sequence";

        public override string getStreamerName() => "SequenceInstr";

        /// <summary>
        /// Every method below passes straight to the select, so the instruction adds no behaviour
        /// of its own; only its identity as an instruction differs.
        /// </summary>
        public override int getImplementationMethod() => getBaseExpression().getImplementationMethod();

        public override ItemType getItemType() => getBaseExpression().getItemType();

        protected internal override int computeCardinality() => getBaseExpression().getCardinality();

        protected internal override int computeSpecialProperties() => getBaseExpression().getSpecialProperties();

        public override Item evaluateItem(XPathContext context) => getBaseExpression().evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context) => getBaseExpression().iterate(context);

        public override void process(Outputter output, XPathContext context)
        {
            getBaseExpression().process(output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy gets a copied select, rebound through the map, and the same location.
            SequenceInstr copy = new SequenceInstr(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
