namespace Saxon.Hej.type.coercion
{
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The coercion to a union (or choice) of atomic types: an untypedAtomic value is cast to the first member type it can be
    /// cast to; any other value is converted (promoted, and by the 4.0 rules relabeled) to the first member type
    /// the rules for that member allow.
    /// </summary>
    public sealed class UnionCoercionPlan : AtomicCoercionPlan
    {
        public static readonly UnionCoercionPlan INSTANCE31 = new UnionCoercionPlan(AtomicCoercionPlan.getInstance(31));
        public static readonly UnionCoercionPlan INSTANCE40 = new UnionCoercionPlan(AtomicCoercionPlan.getInstance(40));

        private readonly AtomicCoercionPlan memberPlan;

        private UnionCoercionPlan(AtomicCoercionPlan memberPlan)
        {
            this.memberPlan = memberPlan;
        }

        protected internal override AtomicValue convert(AtomicValue value, ItemType requiredType, CoercionRequest request)
        {
            XPathException failure = null;
            foreach (ItemType member in requiredType is PlainType p ? p.getPlainMemberTypes() : ((ChoiceType)requiredType).getAlternatives())
            {
                if (!(member is AtomicType m))
                {
                    continue;
                }
                if (!value.isUntypedAtomic())
                {
                    AtomicValue result = memberPlan.convert(value, m, request);
                    if (result != null)
                    {
                        return result;
                    }
                    continue;
                }
                try
                {
                    return Converter.convert(value, m, request.getConfiguration().getConversionRules());
                }
                catch (XPathException e)
                {
                    failure ??= e;
                }
            }
            return failure == null ? null : throw failure;
        }
    }
}
