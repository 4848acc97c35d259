namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>E?*: the values of all entries of each map in E, and all members of each array, in order.</summary>
    public class LookupAllExpression : UnaryExpression
    {
        public LookupAllExpression(Expression start) : base(start)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.INSPECT;

        public override string getExpressionName() => "lookupAll";

        /// <summary>
        /// This is the map value type or array member type when the operand's type says so, else
        /// item().
        /// </summary>
        public override ItemType getItemType() => LookupExpression.memberType(getBaseExpression().getItemType()).getPrimaryType();

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        protected internal override int computeSpecialProperties() => 0;

        public override SequenceIterator iterate(XPathContext context)
        {
            // Results are collected eagerly. All containers are read, and an item that is neither
            // a map nor an array throws before any result is delivered.
            List<Item> result = new List<Item>();
            SequenceIterator containers = getBaseExpression().iterate(context);
            for (Item c; (c = containers.next()) != null;)
            {
                if (c is MapItem map)
                {
                    // Map values come in the order keyValuePairs() gives; array members come in
                    // member order.
                    foreach (ma.map.KeyValuePair pair in map.keyValuePairs())
                    {
                        // Each value is a sequence and is flattened into the result, so an empty
                        // value contributes nothing.
                        LookupExpression.addAll(result, pair.value);
                    }
                }
                else if (c is ArrayItem array)
                {
                    foreach (GroundedValue member in array.members())
                    {
                        LookupExpression.addAll(result, member);
                    }
                }
                else
                {
                    throw LookupExpression.notMapOrArray(c, this);
                }
            }
            return new tree.iter.ListIterator.Of<Item>(result);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            LookupAllExpression e = new LookupAllExpression(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, e);
            return e;
        }

        public override string toShortString() => getBaseExpression().toShortString() + "?*";
    }
}
