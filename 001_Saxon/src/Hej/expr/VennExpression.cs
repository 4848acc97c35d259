namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// The node-set operators union (|), intersect and except: the result is in document order without
    /// duplicates; every item of either operand must be a node (XPTY0004).
    /// </summary>
    public class VennExpression : BinaryExpression
    {
        public override string getStreamerName() => "VennExpression";

        public VennExpression(Expression p1, OperatorSymbol op, Expression p2) : base(p1, op, p2)
        {
        }

        protected override OperandRole getOperandRole(int arg) => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => @operator == OperatorSymbol.UNION ? "union" : @operator == OperatorSymbol.INTERSECT ? "intersect" : "except";

        public override ItemType getItemType()
        {
            ItemType t1 = getLhsExpression().getItemType();
            // Intersect and except return only items of the left operand, so the left operand's
            // type holds.
            if (@operator != OperatorSymbol.UNION)
            {
                return t1;
            }
            ItemType t2 = getRhsExpression().getItemType();
            // Equal types are kept. Two node types that together lie within XNODE widen to any
            // XNode. Anything else widens to any item.
            return t1.Equals(t2) ? t1 : t1 is GNodeType && t2 is GNodeType && UType.XNODE.subsumes(t1.getUType().union(t2.getUType()))
                ? AnyXNodeType.getInstance() : (ItemType)AnyItemType.getInstance();
        }

        protected internal override int computeCardinality()
        {
            int c1 = getLhsExpression().getCardinality();
            int c2 = getRhsExpression().getCardinality();
            if (@operator == OperatorSymbol.UNION)
            {
                // For a union, an empty side leaves the other side's cardinality. Otherwise the
                // result is one or more, and zero is allowed only when both sides allow zero.
                return c1 == StaticProperty.EMPTY ? c2 : c2 == StaticProperty.EMPTY ? c1 : StaticProperty.ALLOWS_ONE_OR_MORE
                    | ((c1 & c2) & StaticProperty.ALLOWS_ZERO);
            }
            // An empty left operand gives an empty result. Otherwise any item may be removed, so
            // zero is added to the left operand's cardinality.
            return c1 == StaticProperty.EMPTY ? c1 : c1 | StaticProperty.ALLOWS_ZERO;
        }

        protected internal override int computeSpecialProperties()
        {
            int p1 = getLhsExpression().getSpecialProperties();
            int p2 = getRhsExpression().getSpecialProperties();
            // A union keeps a property only when both operands have it. The other operators return
            // a subset of the left operand, so the left operand's properties carry over.
            int shared = @operator == OperatorSymbol.UNION ? p1 & p2 : p1;
            // The result is always flagged as an ordered node set, whatever the operands' own
            // properties.
            return StaticProperty.ORDERED_NODESET | (shared & (StaticProperty.CONTEXT_DOCUMENT_NODESET | StaticProperty.SINGLE_DOCUMENT_NODESET
                | StaticProperty.SUBTREE_NODESET | StaticProperty.ATTRIBUTE_NS_NODESET | StaticProperty.NO_NODES_NEWLY_CREATED));
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            // All three iterators take both inputs with the same comparer, so each operand is put
            // in document order first.
            SequenceIterator s1 = sorted(getLhsExpression(), context);
            SequenceIterator s2 = sorted(getRhsExpression(), context);
            ItemOrderComparer comparer = GlobalOrderComparer.getInstance();
            if (@operator == OperatorSymbol.UNION)
            {
                return new UnionEnumeration(s1, s2, comparer);
            }
            return @operator == OperatorSymbol.INTERSECT ? new IntersectionIterator(s1, s2, comparer) : (SequenceIterator)new DifferenceIterator(s1, s2, comparer);
        }

        private static SequenceIterator sorted(Expression operand, XPathContext context)
        {
            SequenceIterator iter = operand.iterate(context);
            // A sort is added only when the operand is not already known to deliver its nodes in
            // document order.
            return operand.hasSpecialProperty(StaticProperty.ORDERED_NODESET) ? iter : new DocumentOrderIterator(iter, GlobalOrderComparer.getInstance());
        }

        public override Expression copy(RebindingMap rebindings)
        {
            VennExpression v = new VennExpression(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, v);
            return v;
        }

        public override string toShortString() =>
            "(" + getLhsExpression().toShortString() + " " + getExpressionName() + " " + getRhsExpression().toShortString() + ")";
    }
}
