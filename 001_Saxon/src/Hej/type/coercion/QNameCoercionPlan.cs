namespace Saxon.Hej.type.coercion
{
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>The coercion to a namespace-sensitive type (xs:QName, xs:NOTATION and their subtypes): an untypedAtomic value cannot be cast to it (XPTY0117).</summary>
    public sealed class QNameCoercionPlan : AtomicCoercionPlan
    {
        private static readonly QNameCoercionPlan INSTANCE = new QNameCoercionPlan();

        public static new QNameCoercionPlan getInstance() => INSTANCE;

        protected internal override AtomicValue convert(AtomicValue value, ItemType requiredType, CoercionRequest request)
        {
            if (value.isUntypedAtomic())
            {
                throw new XPathException("An untypedAtomic value cannot be converted to the namespace-sensitive type " + requiredType, "XPTY0117", request.getLocation()).asTypeError();
            }
            return base.convert(value, requiredType, request);
        }
    }
}
