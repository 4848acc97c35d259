namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>A call on current-group(): the items of the group being processed by the innermost xsl:for-each-group.</summary>
    public class CurrentGroupCall : Expression
    {
        private ForEachGroup controllingInstruction;
        private bool inHigherOrderOperand;

        public override string getExpressionName() => "currentGroup";

        public override string getStreamerName() => "CurrentGroup";

        /// <summary>The xsl:for-each-group whose group this is, as found at compile time.</summary>
        public ForEachGroup getControllingInstruction() => controllingInstruction;

        public void setControllingInstruction(ForEachGroup instruction, bool isInHigherOrderOperand)
        {
            controllingInstruction = instruction;
            inHigherOrderOperand = isInHigherOrderOperand;
        }

        /// <summary>True if the call is in an operand of the instruction that is evaluated more than once per group.</summary>
        public bool isInHigherOrderOperand() => inHigherOrderOperand;

        public override ItemType getItemType() => controllingInstruction?.getSelectExpression().getItemType() ?? AnyItemType.getInstance();

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_CURRENT_GROUP;

        public override SequenceIterator iterate(XPathContext context)
        {
            GroupIterator gi = context.getCurrentGroupIterator()
                ?? throw new XPathException("There is no current group", "XTDE1061", getLocation());
            return gi.currentGroup().iterate();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CurrentGroupCall c = new CurrentGroupCall();
            c.setControllingInstruction(controllingInstruction, inHigherOrderOperand);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
