namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>"A intersect B" where A is at most one node: A if B contains it, otherwise empty; B need not be sorted.</summary>
    public class SingletonIntersectExpression : VennExpression
    {
        public SingletonIntersectExpression(Expression p1, OperatorSymbol op, Expression p2) : base(p1, op, p2)
        {
        }

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_ONE;

        public override Item evaluateItem(XPathContext context)
        {
            Item m = getLhsExpression().evaluateItem(context);
            if (m == null)
            {
                return null;
            }
            if (!(m is NodeInfo node))
            {
                throw new XPathException("Operands of intersect must be nodes", "XPTY0004", context).withLocation(getLocation());
            }
            return containsNode(getRhsExpression().iterate(context), node) ? node : null;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            Item m = evaluateItem(context);
            return m == null ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(m);
        }

        /// <summary>True if the sequence contains the given node (the same node, not merely an equal one).</summary>
        public static bool containsNode(SequenceIterator iter, NodeInfo m)
        {
            Item n;
            while ((n = iter.next()) != null)
            {
                if (n is NodeInfo && n.Equals(m))
                {
                    iter.close();
                    return true;
                }
            }
            return false;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SingletonIntersectExpression s = new SingletonIntersectExpression(getLhsExpression().copy(rebindings), @operator,
                getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, s);
            return s;
        }
    }
}
