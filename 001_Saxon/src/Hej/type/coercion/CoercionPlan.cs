namespace Saxon.Hej.type.coercion
{
    using Saxon.Hej.om;

    /// <summary>
    /// How each item of a value is coerced to a required item type: atomic types atomize, cast untyped values
    /// and promote numbers and URIs; other item types accept instances, and for function types any function
    /// of the right arity.
    /// </summary>
    public abstract class CoercionPlan
    {
        /// <summary>The item coerced to the required item type: zero or more items (atomization may give several).</summary>
        public abstract Sequence coerceItem(Item item, ItemType requiredType, CoercionRequest request);

        /// <summary>The plan for a required item type, by the rules of a language version (31, 40); a choice of plain types is coerced as a union.</summary>
        public static CoercionPlan forItemType(ItemType requiredType, int version = 31) =>
            !requiredType.isPlainType() ? ItemCoercionPlan.INSTANCE : requiredType is PlainType plain ? plain.getCoercionPlan(version)
            : requiredType is ChoiceType ? (version < 40 ? UnionCoercionPlan.INSTANCE31 : UnionCoercionPlan.INSTANCE40) : ItemCoercionPlan.INSTANCE;

        private sealed class ItemCoercionPlan : CoercionPlan
        {
            internal static readonly ItemCoercionPlan INSTANCE = new ItemCoercionPlan();

            public override Sequence coerceItem(Item item, ItemType requiredType, CoercionRequest request)
            {
                if (requiredType.matches(item))
                {
                    return item;
                }
                if (requiredType is SpecificFunctionType f)
                {
                    return expr.FunctionSequenceCoercer.coerce(item, f, request);
                }
                throw request.typeError(requiredType, item);
            }
        }
    }
}
