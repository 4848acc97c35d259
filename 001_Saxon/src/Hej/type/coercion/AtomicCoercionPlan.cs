namespace Saxon.Hej.type.coercion
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The coercion of items to an atomic (plain) type: the item is atomized; untypedAtomic values are cast to
    /// the required type; integers and decimals are promoted to float or double, floats to double, and anyURI
    /// values to string; any other value not of the required type is a type error. By the 4.0 rules a value is
    /// also relabeled to a type derived from its primitive type (an integer to xs:positiveInteger) if it is valid
    /// for it, and to a member of a required union type in the same way.
    /// </summary>
    public sealed class AtomicCoercionPlan : CoercionPlan
    {
        private static readonly AtomicCoercionPlan INSTANCE = new AtomicCoercionPlan(false), INSTANCE40 = new AtomicCoercionPlan(true);

        private readonly bool relabel;

        private AtomicCoercionPlan(bool relabel)
        {
            this.relabel = relabel;
        }

        public static AtomicCoercionPlan getInstance() => INSTANCE;

        /// <summary>The plan of a language version (31, 40).</summary>
        public static AtomicCoercionPlan getInstance(int version) => version >= 40 ? INSTANCE40 : INSTANCE;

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

        private AtomicValue coerceAtomic(AtomicValue value, ItemType requiredType, CoercionRequest request)
        {
            if (requiredType.matches(value))
            {
                return value;
            }
            ConversionRules rules = request.getConfiguration().getConversionRules();
            if (requiredType is AtomicType target)
            {
                TypeHierarchy th = request.getConfiguration().getTypeHierarchy();
                AtomicType source = value.getItemType();
                if (value.isUntypedAtomic()
                    || (target == BuiltInAtomicType.DOUBLE && (th.isSubType(source, BuiltInAtomicType.DECIMAL) || th.isSubType(source, BuiltInAtomicType.FLOAT)))
                    || (target == BuiltInAtomicType.FLOAT && th.isSubType(source, BuiltInAtomicType.DECIMAL))
                    || (target == BuiltInAtomicType.STRING && th.isSubType(source, BuiltInAtomicType.ANY_URI)))
                {
                    return Converter.convert(value, target, rules);
                }
                if (relabel && relabeled(value, target, rules) is AtomicValue r)
                {
                    return r;
                }
            }
            else if (value.isUntypedAtomic() && requiredType is PlainType union)
            {
                // cast to a union type (such as xs:numeric): the first member type the value casts to
                XPathException failure = null;
                foreach (PlainType member in union.getPlainMemberTypes())
                {
                    try
                    {
                        if (member is AtomicType memberType)
                        {
                            return Converter.convert(value, memberType, rules);
                        }
                    }
                    catch (XPathException e)
                    {
                        failure ??= e;
                    }
                }
                throw failure ?? request.typeError(requiredType, value);
            }
            else if (relabel && requiredType is PlainType members)
            {
                foreach (PlainType member in members.getPlainMemberTypes())
                {
                    if (member is AtomicType m && relabeled(value, m, rules) is AtomicValue r)
                    {
                        return r;
                    }
                }
            }
            throw request.typeError(requiredType, value);
        }

        /// <summary>The value as an instance of a type derived from its primitive type, if its canonical form is valid there; else null.</summary>
        private static AtomicValue relabeled(AtomicValue value, AtomicType target, ConversionRules rules)
        {
            if (target.getPrimitiveType() != value.getItemType().getPrimitiveType())
            {
                return null;
            }
            try
            {
                return Converter.convert(new StringValue(value.getStringValue()), target, rules);
            }
            catch (XPathException)
            {
                return null;
            }
        }
    }
}
