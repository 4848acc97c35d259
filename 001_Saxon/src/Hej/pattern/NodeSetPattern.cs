namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern given by an expression selecting nodes (a variable reference, a path starting with a
    /// call such as id() or doc(), or a path from the document that the optimizer makes for a key): an
    /// item matches if it is among the nodes the expression selects with the root of the item's tree
    /// as context item.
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
            SequenceIterator iter = select(item is NodeInfo node ? node.getRoot() : item, context);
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

        private SequenceIterator select(Item origin, XPathContext context)
        {
            XPathContext c2 = context.newMinorContext();
            c2.trackFocus(SingletonIterator.makeIterator(origin)).next();
            return getSelectionExpression().iterate(c2);
        }

        /// <summary>The nodes the pattern matches in the tree with the given root.</summary>
        public HashSet<NodeInfo> selectNodes(NodeInfo root, XPathContext context)
        {
            HashSet<NodeInfo> nodes = new HashSet<NodeInfo>();
            SequenceIterator iter = select(root, context);
            for (Item n; (n = iter.next()) != null;)
            {
                if (n is NodeInfo node && node.getRoot().Equals(root))
                {
                    nodes.Add(node);
                }
            }
            return nodes;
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
