namespace Saxon.Hej.type.coercion
{
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The 4.0 coercion to an atomic type: as by the 3.1 rules, and besides a value is relabeled to a type derived
    /// from its primitive type (an integer to xs:positiveInteger) if its canonical form is valid for that type.
    /// </summary>
    public sealed class DerivedAtomicCoercionPlan : AtomicCoercionPlan
    {
        private static readonly DerivedAtomicCoercionPlan INSTANCE = new DerivedAtomicCoercionPlan();

        public static new DerivedAtomicCoercionPlan getInstance() => INSTANCE;

        protected internal override AtomicValue convert(AtomicValue value, ItemType requiredType, CoercionRequest request)
        {
            AtomicValue result = base.convert(value, requiredType, request);
            if (result != null || !(requiredType is AtomicType target) || target.getPrimitiveType() != value.getItemType().getPrimitiveType())
            {
                return result;
            }
            try
            {
                return Converter.convert(new StringValue(value.getStringValue()), target, request.getConfiguration().getConversionRules());
            }
            catch (XPathException)
            {
                return null;
            }
        }
    }
}
