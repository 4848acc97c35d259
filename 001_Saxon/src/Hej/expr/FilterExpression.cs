namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A filter E[P]: the items of E for which the predicate P, evaluated with each item as the focus,
    /// is true. A predicate whose value is a single number is a position test (true where it equals
    /// the position); any other value is taken by its effective boolean value.
    /// </summary>
    public class FilterExpression : Expression
    {
        public override string getStreamerName() => "FilterExpression";

        /// <summary>The role of a predicate: evaluated once per item of the base, with that item as the focus.</summary>
        public static readonly OperandRole FILTER_PREDICATE =
            new OperandRole(OperandRole.SETS_NEW_FOCUS | OperandRole.HIGHER_ORDER, OperandUsage.INSPECTION);

        private readonly Operand @base;
        private readonly Operand filter;

        public FilterExpression(Expression @base, Expression filter)
        {
            this.@base = new Operand(this, @base, OperandRole.FOCUS_CONTROLLING_SELECT);
            this.filter = new Operand(this, filter, FILTER_PREDICATE);
            ExpressionTool.copyLocationInfo(@base, this);
        }

        /// <summary>Set (by saxon:unindexed) when the optimizer must not replace the expression by an index lookup.</summary>
        internal bool doNotIndex;

        public void disableIndexing()
        {
            doNotIndex = true;
        }

        public override string getExpressionName() => "filter";

        public override IEnumerable<Operand> operands() => operandList(@base, filter);

        public Expression getSelectExpression() => @base.getChildExpression();

        public Expression getBase() => @base.getChildExpression();

        public Expression getLhsExpression() => @base.getChildExpression();

        public Expression getFilter() => filter.getChildExpression();

        public Expression getActionExpression() => filter.getChildExpression();

        /// <summary>True if the predicate may depend on the position: it may be numeric, or it uses position() or last().</summary>
        public bool isFilterIsPositional()
        {
            Expression f = getFilter();
            return f.getItemType().getUType().overlaps(UType.NUMERIC)
                || (f.getDependencies() & (StaticProperty.DEPENDS_ON_POSITION | StaticProperty.DEPENDS_ON_LAST)) != 0;
        }

        public bool isPositional(TypeHierarchy th) => isFilterIsPositional();

        /// <summary>
        /// After optimizing the operands, the optimizer may reorder the predicates of a non-positional filter and
        /// (unless indexing is disabled) replace a filter on an indexable comparison by a key or index lookup.
        /// </summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            Optimizer opt = visitor.obtainOptimizer();
            FilterExpression f = isFilterIsPositional() ? this : opt.reorderPredicates(this, visitor, contextInfo);
            f.setParentExpression(getParentExpression());
            int indexable = doNotIndex ? 0 : opt.isIndexableFilter(f.getFilter());
            return indexable == 0 ? f : opt.tryIndexedFilter(f, visitor, indexable > 0, contextInfo.getItemType().getPrimitiveType() == Type.DOCUMENT);
        }

        public override ItemType getItemType() => getSelectExpression().getItemType();

        protected internal override int computeCardinality()
        {
            if (getFilter() is Literal lit && lit.getGroundedValue() is NumericValue)
            {
                return StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
            return getSelectExpression().getCardinality() | StaticProperty.ALLOWS_ZERO;
        }

        protected internal override int computeSpecialProperties() => getSelectExpression().getSpecialProperties();

        public override SequenceIterator iterate(XPathContext context)
        {
            if (getFilter() is Literal lit && lit.getGroundedValue() is NumericValue n)
            {
                int pos = n.asSubscript();
                if (pos < 1)
                {
                    return EmptyIterator.INSTANCE;
                }
                SequenceIterator all = getSelectExpression().iterate(context);
                Item item = null;
                for (int i = 0; i < pos && (item = all.next()) != null; i++)
                {
                }
                all.close();
                return item == null ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(item);
            }
            XPathContext c = context.newMinorContext();
            return new FilterIterator(c.trackFocus(getSelectExpression().iterate(context)), getFilter(), c);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            FilterExpression fe = new FilterExpression(getSelectExpression().copy(rebindings), getFilter().copy(rebindings));
            fe.doNotIndex = doNotIndex;
            ExpressionTool.copyLocationInfo(this, fe);
            return fe;
        }

        public override bool Equals(object other) => other is FilterExpression f
            && getSelectExpression().isEqual(f.getSelectExpression()) && getFilter().isEqual(f.getFilter());

        protected internal override int computeHashCode() => "FilterExpression".GetHashCode() ^ getSelectExpression().GetHashCode() * 7 ^ getFilter().GetHashCode();

        public override string toShortString() => getSelectExpression().toShortString() + "[" + getFilter().toShortString() + "]";

        public override string ToString() => toShortString();
    }
}
