namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern given by an expression selecting nodes (e.g. a variable reference, or a path rooted at
    /// "/"): an item matches if it is among the nodes the expression selects, the expression being
    /// evaluated with the item as context item (so a rooted path selects within the item's document).
    /// </summary>
    public class NodeSetPattern : Pattern
    {
        private readonly Operand selectionOp;

        public NodeSetPattern(Expression selection)
        {
            selectionOp = new Operand(this, selection, OperandRole.NAVIGATE);
        }

        public Expression getSelectionExpression() => selectionOp.getChildExpression();

        public override IEnumerable<Operand> operands() => new List<Operand> { selectionOp };

        public override bool matches(Item item, XPathContext context)
        {
            XPathContext c2 = context.newMinorContext();
            c2.trackFocus(SingletonIterator.makeIterator(item)).next();
            SequenceIterator iter = getSelectionExpression().iterate(c2);
            for (Item n; (n = iter.next()) != null;)
            {
                if (n.Equals(item))
                {
                    iter.close();
                    return true;
                }
            }
            return false;
        }

        public override UType getUType() => getSelectionExpression().getItemType().getUType();

        public override ItemType getItemType() => getSelectionExpression().getItemType();

        public override bool isMotionless() => false;

        public override Expression copy(RebindingMap rebindings)
        {
            NodeSetPattern n = new NodeSetPattern(getSelectionExpression().copy(rebindings));
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) => other is NodeSetPattern p && getSelectionExpression().isEqual(p.getSelectionExpression());

        protected internal override int computeHashCode() => 0x73108728 ^ getSelectionExpression().GetHashCode();

        public override string toShortString() => getSelectionExpression().toShortString();
    
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.nodeSet", this);
            getSelectionExpression().export(@out);
            @out.endElement();
        }
}
}
