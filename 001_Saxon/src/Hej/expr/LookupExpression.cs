namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// E?K: for each map or array in E, and each key in the atomized value of K, the map entry's value or
    /// the array member at that position. K is evaluated once, with the focus of the whole expression.
    /// </summary>
    public class LookupExpression : Expression
    {
        private readonly Operand lhs;
        private readonly Operand key;

        public LookupExpression(Expression start, Expression key)
        {
            lhs = new Operand(this, start, OperandRole.INSPECT);
            // The key is wrapped in an atomizer, so it yields only atomic values; the cast in
            // iterate relies on this.
            this.key = new Operand(this, Atomizer.makeAtomizer(key, null), OperandRole.ATOMIC_SEQUENCE);
            ExpressionTool.copyLocationInfo(start, this);
        }

        public override string getExpressionName() => "lookup";

        public override IEnumerable<Operand> operands() => operandList(lhs, key);

        public Expression getBaseExpression() => lhs.getChildExpression();

        public Expression getKeyExpression() => key.getChildExpression();

        /// <summary>The member type of an array or value type of a map known statically, else item().</summary>
        public override ItemType getItemType() => memberType(getBaseExpression().getItemType()).getPrimaryType();

        /// <summary>
        /// Shared with LookupAllExpression. Any other container type gives item()*.
        /// </summary>
        internal static SequenceType memberType(ItemType container) =>
            container is ArrayItemType a ? a.getMemberType() : container is MapType m ? m.getValueType() : SequenceType.ANY_SEQUENCE;

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override SequenceIterator iterate(XPathContext context)
        {
            // Keys are evaluated once, before any container, and reused for every container. An
            // error in the key expression is raised even when the left operand is empty.
            List<AtomicValue> keys = new List<AtomicValue>();
            SequenceIterator k = getKeyExpression().iterate(context);
            for (Item item; (item = k.next()) != null;)
            {
                keys.Add((AtomicValue)item);
            }
            List<Item> result = new List<Item>();
            SequenceIterator containers = getBaseExpression().iterate(context);
            for (Item c; (c = containers.next()) != null;)
            {
                // Results are ordered by container, then by key. For keys ("a","b") over maps m1
                // and m2 the order is m1?a, m1?b, m2?a, m2?b.
                foreach (AtomicValue kv in keys)
                {
                    addAll(result, select(c, kv, context));
                }
            }
            return new tree.iter.ListIterator.Of<Item>(result);
        }

        private GroundedValue select(Item container, AtomicValue k, XPathContext context)
        {
            if (container is MapItem map)
            {
                // A key absent from the map gives empty, not an error.
                return map.get(k) ?? (GroundedValue)EmptySequence.INSTANCE;
            }
            if (container is ArrayItem array)
            {
                // Only IntegerValue is accepted, so a decimal key such as 1.0 is XPTY0004 even
                // though its value is integral.
                if (!(k is IntegerValue))
                {
                    throw new XPathException("An array lookup key must be an integer, supplied: " + Type.displayTypeName(k), "XPTY0004", getLocation()).asTypeError();
                }
                // The member is fetched by calling the array as a function; the result is
                // materialized so that addAll can iterate it.
                return array.call(context, new Sequence[] { k }).materialize();
            }
            throw notMapOrArray(container, this);
        }

        internal static XPathException notMapOrArray(Item item, Expression exp) =>
            new XPathException("The left-hand operand of '?' must be a map or array; the supplied value is " + Type.displayTypeName(item),
                "XPTY0004", exp.getLocation()).asTypeError();

        /// <summary>
        /// Appends every item of the value, so nested sequences are flattened and an empty value
        /// adds nothing.
        /// </summary>
        internal static void addAll(List<Item> result, GroundedValue value)
        {
            SequenceIterator iter = value.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                result.Add(item);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            LookupExpression e = new LookupExpression(getBaseExpression().copy(rebindings), getKeyExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, e);
            return e;
        }

        public override string toShortString() => getBaseExpression().toShortString() + "?" + getKeyExpression().toShortString();
    }
}
