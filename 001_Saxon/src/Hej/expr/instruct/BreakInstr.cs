namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;

    /// <summary>xsl:break: ends the innermost xsl:iterate after writing the value of its select expression (if any).</summary>
    public class BreakInstr : Instruction, XPathContextMajor.TailCallInfo
    {
        private readonly Operand selectOp;

        public BreakInstr(Expression select)
        {
            // Without a select expression, the instruction writes the empty sequence, that is,
            // nothing.
            selectOp = new Operand(this, select ?? Literal.makeEmptySequence(), OperandRole.SAME_FOCUS_ACTION);
        }

        public override string getExpressionName() => "break";

        public override string getStreamerName() => "BreakInstr";

        public Expression getSelect() => selectOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp);

        public override void process(Outputter output, XPathContext context)
        {
            getSelect().process(output, context);
            // The select value is written first. The break is then recorded in the major context.
            context.getMajorContext().requestTailCall(this);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            BreakInstr b = new BreakInstr(getSelect().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, b);
            return b;
        }
    }
}
