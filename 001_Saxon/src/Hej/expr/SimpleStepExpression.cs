namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>A path E/axis::test where E selects at most one node: the axis step is evaluated once, sorted only for a reverse axis.</summary>
    public class SimpleStepExpression : SlashExpression
    {
        public SimpleStepExpression(Expression start, Expression step) : base(start, step)
        {
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            // Uses evaluateItem, so the select expression must yield at most one item; an empty
            // result gives an empty path.
            Item origin = getSelectExpression().evaluateItem(context);
            if (origin == null)
            {
                return EmptyIterator.INSTANCE;
            }
            if (!(origin is NodeInfo))
            {
                // A non-node start is XPTY0019.
                throw new XPathException("The first operand of '/' must be a node", "XPTY0019", context).withLocation(getLocation());
            }
            // A minor context holds the origin as the context item, leaving the caller's context
            // unchanged.
            XPathContext c = context.newMinorContext();
            c.setCurrentIterator(new ManualIterator(origin));
            return order(getActionExpression().iterate(c));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SimpleStepExpression s2 = new SimpleStepExpression(getSelectExpression().copy(rebindings), getActionExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, s2);
            return s2;
        }
    }
}
