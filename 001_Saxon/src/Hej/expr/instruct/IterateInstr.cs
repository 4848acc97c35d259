namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// xsl:iterate: the action is evaluated for each item selected in turn, with parameters whose
    /// values xsl:next-iteration sets for the next item; xsl:break ends the iteration early, and
    /// otherwise the on-completion expression is evaluated at the end, with no context item.
    /// </summary>
    public class IterateInstr : Instruction, ContextSwitchingExpression
    {
        private readonly Operand selectOp;
        private readonly Operand actionOp;
        private readonly Operand initiallyOp;
        private readonly Operand onCompletionOp;

        /// <summary>An iteration; initiallyExp declares the parameters (xsl:param children) and gives them their first values.</summary>
        public IterateInstr(Expression select, Expression initiallyExp, Expression action, Expression onCompletion)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            initiallyOp = new Operand(this, initiallyExp, OperandRole.NAVIGATE);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            onCompletionOp = new Operand(this, onCompletion ?? Literal.makeEmptySequence(), OperandRole.SAME_FOCUS_ACTION);
        }

        public override string getExpressionName() => "iterate";

        public override string getStreamerName() => "Iterate";

        public Expression getSelectExpression() => selectOp.getChildExpression();

        public Expression getActionExpression() => actionOp.getChildExpression();

        public Expression getInitiallyExp() => initiallyOp.getChildExpression();

        public Expression getOnCompletion() => onCompletionOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp, initiallyOp, actionOp, onCompletionOp);

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {}, ("select", selectOp.getChildExpression()), ("init", initiallyOp.getChildExpression()), ("action", actionOp.getChildExpression()), ("completion", onCompletionOp.getChildExpression()));

        /// <summary>
        /// The bitwise AND keeps NO_NODES_NEWLY_CREATED only if both the action and on-completion
        /// have it. Otherwise nodes may be created.
        /// </summary>
        public override bool mayCreateNewNodes() =>
            (getActionExpression().getSpecialProperties() & getOnCompletion().getSpecialProperties() & StaticProperty.NO_NODES_NEWLY_CREATED) == 0;

        public override void process(Outputter output, XPathContext context)
        {
            // A new major context with no local parameters or current template rule, so the
            // enclosing template's parameters and rule are not visible inside the iteration.
            XPathContextMajor c2 = context.newContext();
            c2.setLocalParameters(null);
            c2.setCurrentTemplateRule(null);
            // The parameters are bound in c2 before select is iterated, so their slots hold
            // initial values for the first action.
            getInitiallyExp().process(output, c2);
            // Select is evaluated in the outer context, not c2.
            FocusIterator focus = c2.trackFocus(getSelectExpression().iterate(context));
            Expression action = getActionExpression();
            while (focus.next() != null)
            {
                // Cleared before each action, so a request left by the previous item is not
                // mistaken for a break by this one.
                c2.requestTailCall(null);
                action.process(output, c2);
                // xsl:break leaves itself as the tail-call info. The iteration then stops at once
                // without the on-completion expression.
                if (c2.getTailCallInfo() is BreakInstr)
                {
                    c2.requestTailCall(null);
                    focus.close();
                    return;
                }
            }
            c2.requestTailCall(null);
            // The focus is cleared so on-completion runs with no context item.
            c2.setCurrentIterator(null);
            getOnCompletion().process(output, c2);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            IterateInstr i = new IterateInstr(getSelectExpression().copy(rebindings), getInitiallyExp().copy(rebindings),
                getActionExpression().copy(rebindings), getOnCompletion().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, i);
            return i;
        }
    }
}
