namespace Saxon.Hej.expr.accum
{
    using Saxon.Hej.trace;
    using Saxon.Hej.trans.rules;

    /// <summary>
    /// An xsl:accumulator-rule as the action of a rule: the expression computing the new value of
    /// the accumulator, in which the current value is the supplied parameter in slot 0.
    /// </summary>
    public class AccumulatorRule : RuleTarget
    {
        private readonly Expression newValueExpression;
        private readonly SlotManager stackFrameMap;
        private readonly bool postDescent;
        private bool capturing;

        public AccumulatorRule(Expression newValueExpression, SlotManager stackFrameMap, bool postDescent)
        {
            this.newValueExpression = newValueExpression;
            this.stackFrameMap = stackFrameMap;
            this.postDescent = postDescent;
        }

        public Expression getNewValueExpression() => newValueExpression;

        public SlotManager getStackFrameMap() => stackFrameMap;

        /// <summary>True for a rule with phase="end".</summary>
        public bool isPostDescent() => postDescent;

        /// <summary>True if the rule has saxon:capture="yes": in streaming, it sees a copy of the whole node.</summary>
        public bool isCapturing() => capturing;

        public void setCapturing(bool capturing)
        {
            this.capturing = capturing;
        }

        /// <summary>Export as an accRule element (the slots of its frame, flags p post-descent, c capturing) holding the new-value expression.</summary>
        public void export(ExpressionPresenter @out)
        {
            @out.startElement("accRule");
            @out.emitAttribute("slots", stackFrameMap.getNumberOfVariables().ToString());
            @out.emitAttribute("flags", (postDescent ? "p" : "") + (capturing ? "c" : ""));
            newValueExpression.export(@out);
            @out.endElement();
        }

        public void registerRule(Rule rule)
        {
        }
    }
}
