namespace Saxon.Hej.type.coercion
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The coercion of items to an atomic type: the item is atomized; untypedAtomic values are cast to the
    /// required type; integers and decimals are promoted to float or double, floats to double, and anyURI
    /// values to string; any other value not of the required type is a type error. Subclasses convert in
    /// other ways (<see cref="DerivedAtomicCoercionPlan"/>, <see cref="QNameCoercionPlan"/>, <see cref="UnionCoercionPlan"/>).
    /// </summary>
    public class AtomicCoercionPlan : CoercionPlan
    {
        private static readonly AtomicCoercionPlan INSTANCE = new AtomicCoercionPlan();

        protected AtomicCoercionPlan()
        {
        }

        public static AtomicCoercionPlan getInstance() => INSTANCE;

        /// <summary>The plan of a language version (31, 40): from 4.0 values are also relabeled to derived types.</summary>
        public static AtomicCoercionPlan getInstance(int version) => version >= 40 ? DerivedAtomicCoercionPlan.getInstance() : INSTANCE;

        public override Sequence coerceItem(Item item, ItemType requiredType, CoercionRequest request)
        {
            if (item is AtomicValue a)
            {
                return coerceAtomic(a, requiredType, request);
            }
            List<AtomicValue> result = new List<AtomicValue>();
            SequenceIterator iter = item.atomize().iterate();
            for (Item v; (v = iter.next()) != null;)
            {
                result.Add(coerceAtomic((AtomicValue)v, requiredType, request));
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        private AtomicValue coerceAtomic(AtomicValue value, ItemType requiredType, CoercionRequest request) =>
            requiredType.matches(value) ? value : convert(value, requiredType, request) ?? throw request.typeError(requiredType, value);

        /// <summary>A value that is not an instance of the required type converted to it by the rules of this plan, or null if they allow none.</summary>
        protected internal virtual AtomicValue convert(AtomicValue value, ItemType requiredType, CoercionRequest request)
        {
            if (requiredType is AtomicType target)
            {
                TypeHierarchy th = request.getConfiguration().getTypeHierarchy();
                AtomicType source = value.getItemType();
                if (value.isUntypedAtomic()
                    || (target == BuiltInAtomicType.DOUBLE && (th.isSubType(source, BuiltInAtomicType.DECIMAL) || th.isSubType(source, BuiltInAtomicType.FLOAT)))
                    || (target == BuiltInAtomicType.FLOAT && th.isSubType(source, BuiltInAtomicType.DECIMAL))
                    || (target == BuiltInAtomicType.STRING && th.isSubType(source, BuiltInAtomicType.ANY_URI)))
                {
                    return Converter.convert(value, target, request.getConfiguration().getConversionRules());
                }
            }
            return null;
        }
    }
}
