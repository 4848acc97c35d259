namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>xsl:next-iteration: sets the parameters of the innermost xsl:iterate for its next item (all values are computed before any is set).</summary>
    public class NextIteration : Instruction, XPathContextMajor.TailCallInfo
    {
        private WithParam[] actualParams = WithParam.EMPTY_ARRAY;

        public override string getExpressionName() => "nextIteration";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            WithParam.exportParameters(actualParams, WithParam.EMPTY_ARRAY, @out);
            @out.endElement();
        }

        public override string getStreamerName() => "NextIteration";

        public WithParam[] getParameters() => actualParams;

        /// <summary>Set the parameters, each giving the slot of the iterate parameter it sets.</summary>
        public void setParameters(WithParam[] parameters)
        {
            actualParams = parameters;
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            WithParam.gatherOperands(this, actualParams, list);
            return list;
        }

        public override void process(Outputter output, XPathContext context)
        {
            // Every new value is computed before any slot is assigned. A parameter that refers to
            // another iterate parameter therefore sees its old value, so swapping $a and $b works.
            Sequence[] values = new Sequence[actualParams.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = actualParams[i].getSelectValue(context);
            }
            for (int i = 0; i < values.Length; i++)
            {
                context.setLocalVariable(actualParams[i].getSlotNumber(), values[i]);
            }
            // This instruction does not loop itself. The enclosing iterate picks up the tail-call
            // request and moves to its next item with the new values.
            context.getMajorContext().requestTailCall(this);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            NextIteration n = new NextIteration();
            // The copied parameters are bound to the new instance n, not to this one.
            n.actualParams = WithParam.copy(n, actualParams, rebindings);
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
