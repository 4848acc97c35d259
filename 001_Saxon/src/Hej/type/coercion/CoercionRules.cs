namespace Saxon.Hej.type.coercion
{
    using System.Collections.Generic;
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.value;

    /// <summary>
    /// The coercion rules (the function conversion rules of XPath 3.1) applied to a value at run time:
    /// each item is coerced by the plan for the required item type, then the number of items is checked.
    /// </summary>
    public sealed class CoercionRules
    {
        private static readonly CoercionRules RULES31 = new CoercionRules(31);
        private static readonly CoercionRules RULES40 = new CoercionRules(40);

        private readonly int version;

        private CoercionRules(int version)
        {
            this.version = version;
        }

        /// <summary>The rules of a language version (31 or 40).</summary>
        public static CoercionRules forVersion(Configuration config, int version) => version >= 40 ? RULES40 : RULES31;

        public int getVersion() => version;

        /// <summary>
        /// The value coerced to the required type (XPTY0004, or the role's error code, if it cannot be). A value
        /// whose known type <paramref name="suppliedType"/> is already a subtype is returned unchanged.
        /// </summary>
        public Sequence coerce(Sequence value, SequenceType requiredType, SequenceType suppliedType, Configuration config,
            Supplier<RoleDiagnostic> role, Location location)
        {
            ItemType required = requiredType.getPrimaryType();
            int card = requiredType.getCardinality();
            if ((required is AnyItemType && card == StaticProperty.ALLOWS_ZERO_OR_MORE)
                || (Cardinality.subsumes(card, suppliedType.getCardinality()) && config.getTypeHierarchy().isSubType(suppliedType.getPrimaryType(), required)))
            {
                return value;
            }
            CoercionRequest request = new CoercionRequest(requiredType, config, role, location);
            CoercionPlan plan = CoercionPlan.forItemType(required, version);
            List<Item> result = new List<Item>();
            SequenceIterator iter = value.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                LookupExpression.addAll(result, plan.coerceItem(item, required, request).materialize());
            }
            checkCardinality(result.Count, card, request);
            return SequenceExtent.makeSequenceExtent(result);
        }

        /// <summary>Report a type error if a value of <paramref name="count"/> items does not have the required cardinality.</summary>
        internal static void checkCardinality(int count, int card, CoercionRequest request)
        {
            if (count == 0 ? Cardinality.allowsZero(card) : count == 1 ? (card & StaticProperty.ALLOWS_ONE) != 0 : Cardinality.allowsMany(card))
            {
                return;
            }
            RoleDiagnostic r = request.getRole()();
            string message = count == 0 ? "An empty sequence is not allowed as the " + r.getMessage()
                : card == StaticProperty.EMPTY ? "The only value allowed for the " + r.getMessage() + " is an empty sequence"
                : "A sequence of more than one item is not allowed as the " + r.getMessage();
            throw new trans.XPathException(message, r.getErrorCode(), request.getLocation()).asTypeError();
        }
    }
}
