namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Sorts a sequence (the select of xsl:for-each or xsl:apply-templates with xsl:sort): each key is
    /// evaluated with the item as context item, its position in the input as context position and the
    /// input's length as context size; items with equal keys keep their input order.
    /// </summary>
    public class SortExpression : Expression
    {
        private static readonly OperandRole SORT_KEYS_ROLE = new OperandRole(OperandRole.SETS_NEW_FOCUS | OperandRole.HIGHER_ORDER, OperandUsage.ABSORPTION);

        private readonly Operand select;
        private readonly Operand sortKeys;

        public SortExpression(Expression select, SortKeyDefinitionList sortKeys)
        {
            this.select = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            this.sortKeys = new Operand(this, sortKeys, SORT_KEYS_ROLE);
        }

        public override IEnumerable<Operand> operands() => operandList(select, sortKeys);

        public Expression getBaseExpression() => select.getChildExpression();

        public Operand getBaseOperand() => select;

        public SortKeyDefinitionList getSortKeyDefinitionList() => (SortKeyDefinitionList)sortKeys.getChildExpression();

        public override ItemType getItemType() => getBaseExpression().getItemType();

        protected internal override int computeCardinality() => getBaseExpression().getCardinality();

        /// <summary>The properties of the input, except that the order is no longer document order.</summary>
        protected internal override int computeSpecialProperties() =>
            getBaseExpression().getSpecialProperties() & ~(StaticProperty.ORDERED_NODESET | StaticProperty.REVERSE_DOCUMENT_ORDER);

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            SortKeyDefinitionList keys = getSortKeyDefinitionList();
            AtomicComparer[] comparers = keys.makeComparators(context);
            XPathContext c = context.newMinorContext();
            FocusIterator iter = c.trackFocus(getBaseExpression().iterate(context));
            List<Item> items = new List<Item>();
            List<AtomicValue[]> keyValues = new List<AtomicValue[]>();
            for (Item item; (item = iter.next()) != null;)
            {
                items.Add(item);
                keyValues.Add(keys.evaluateKeys(c));
            }
            int[] order = SortKeyDefinitionList.sortOrder(keyValues, comparers);
            return new ListIterator.Of<Item>(System.Array.ConvertAll(order, i => items[i]));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SortExpression copy = new SortExpression(getBaseExpression().copy(rebindings), (SortKeyDefinitionList)getSortKeyDefinitionList().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override string getExpressionName() => "sort";

        public override string getStreamerName() => "SortExpression";
    }
}
