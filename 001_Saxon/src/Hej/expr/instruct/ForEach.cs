namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Evaluates the action once for each item of the select expression, that item being the focus, and
    /// concatenates the results in order: xsl:for-each, and the simple map operator "!" of XPath.
    /// </summary>
    public class ForEach : Instruction
    {
        private readonly Operand selectOp;
        private readonly Operand actionOp;

        public ForEach(Expression select, Expression action)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public Expression getSelectExpression() => selectOp.getChildExpression();

        public Expression getActionExpression() => actionOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp, actionOp);

        public override string getExpressionName() => "forEach";

        public override string getStreamerName() => "ForEach";

        public override ItemType getItemType() => getActionExpression().getItemType();

        protected internal override int computeCardinality() =>
            Cardinality.multiply(getSelectExpression().getCardinality(), getActionExpression().getCardinality());

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            XPathContext c = context.newMinorContext();
            c.trackFocus(getSelectExpression().iterate(context));
            Expression action = getActionExpression();
            return new ContextMappingIterator(c1 => action.iterate(c1), c);
        }

        public override void process(Outputter output, XPathContext context)
        {
            XPathContext c = context.newMinorContext();
            FocusIterator iter = c.trackFocus(getSelectExpression().iterate(context));
            Expression action = getActionExpression();
            while (iter.next() != null)
            {
                action.process(output, c);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ForEach f = new ForEach(getSelectExpression().copy(rebindings), getActionExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }
    }
}
