namespace Saxon.Hej.value
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>A sequence type: an item type together with the cardinality (occurrence indicator) of the sequence.</summary>
    public sealed class SequenceType
    {
        private readonly ItemType primaryType;
        private readonly int cardinality;

        public static readonly SequenceType ANY_SEQUENCE = new SequenceType(AnyItemType.INSTANCE, StaticProperty.ALLOWS_ZERO_OR_MORE);
        public static readonly SequenceType SINGLE_ITEM = new SequenceType(AnyItemType.INSTANCE, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_ITEM = new SequenceType(AnyItemType.INSTANCE, StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType NON_EMPTY_SEQUENCE = new SequenceType(AnyItemType.INSTANCE, StaticProperty.ALLOWS_ONE_OR_MORE);
        public static readonly SequenceType SINGLE_ATOMIC = one(BuiltInAtomicType.ANY_ATOMIC);
        public static readonly SequenceType ATOMIC_SEQUENCE = zeroOrMore(BuiltInAtomicType.ANY_ATOMIC);
        public static readonly SequenceType SINGLE_STRING = one(BuiltInAtomicType.STRING);
        public static readonly SequenceType OPTIONAL_STRING = optional(BuiltInAtomicType.STRING);
        public static readonly SequenceType STRING_SEQUENCE = zeroOrMore(BuiltInAtomicType.STRING);
        public static readonly SequenceType SINGLE_INTEGER = one(BuiltInAtomicType.INTEGER);
        public static readonly SequenceType OPTIONAL_DECIMAL = optional(BuiltInAtomicType.DECIMAL);
        public static readonly SequenceType SINGLE_BOOLEAN = one(BuiltInAtomicType.BOOLEAN);
        public static readonly SequenceType OPTIONAL_BOOLEAN = optional(BuiltInAtomicType.BOOLEAN);
        public static readonly SequenceType SINGLE_QNAME = one(BuiltInAtomicType.QNAME);
        public static readonly SequenceType ANY_URI_SEQUENCE = zeroOrMore(BuiltInAtomicType.ANY_URI);
        public static readonly SequenceType SINGLE_NODE = one(AnyXNodeType.getInstance());
        public static readonly SequenceType OPTIONAL_NODE = optional(AnyXNodeType.getInstance());
        public static readonly SequenceType NODE_SEQUENCE = zeroOrMore(AnyXNodeType.getInstance());
        public static readonly SequenceType SINGLE_GNODE = one(AnyGNodeType.getInstance());
        public static readonly SequenceType GNODE_SEQUENCE = zeroOrMore(AnyGNodeType.getInstance());
        public static readonly SequenceType FUNCTION_ITEM_SEQUENCE = zeroOrMore(AnyFunctionType.getInstance());
        private static SequenceType singleMap;

        /// <summary>map(*): made on first use, as the map type's own initialization uses sequence types.</summary>
        public static SequenceType SINGLE_MAP => singleMap ??= one(Saxon.Hej.ma.map.MapType.ANY_MAP_TYPE);

        public SequenceType(ItemType primaryType, int cardinality)
        {
            this.primaryType = primaryType;
            this.cardinality = cardinality & StaticProperty.CARDINALITY_MASK;
        }

        public static SequenceType makeSequenceType(ItemType primaryType, int cardinality) => new SequenceType(primaryType, cardinality);

        public static SequenceType one(ItemType type) => new SequenceType(type, StaticProperty.EXACTLY_ONE);

        public static SequenceType optional(ItemType type) => new SequenceType(type, StaticProperty.ALLOWS_ZERO_OR_ONE);

        public static SequenceType zeroOrMore(ItemType type) => new SequenceType(type, StaticProperty.ALLOWS_ZERO_OR_MORE);

        public static SequenceType oneOrMore(ItemType type) => new SequenceType(type, StaticProperty.ALLOWS_ONE_OR_MORE);

        public ItemType getPrimaryType() => primaryType;

        public int getCardinality() => cardinality;

        /// <summary>True if both types have the same cardinality and item types with the same instances.</summary>
        public bool isSameType(SequenceType other, TypeHierarchy th)
        {
            return cardinality == other.cardinality && th.relationship(primaryType, other.primaryType) == Affinity.SAME_TYPE;
        }

        /// <summary>True if the value is an instance of this sequence type: every item matches the item type and the length fits the cardinality.</summary>
        public bool matches(Sequence value, TypeHierarchy th)
        {
            int count = 0;
            SequenceIterator iter = value.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                count++;
                if (!primaryType.matches(item) || (count > 1 && !Cardinality.allowsMany(cardinality)))
                {
                    iter.close();
                    return false;
                }
            }
            return count == 0 ? Cardinality.allowsZero(cardinality) : count > 1 || (cardinality & StaticProperty.ALLOWS_ONE) != 0;
        }

        /// <summary>The type as an alpha code: the occurrence indicator ("1" for exactly one, "0" for empty) then the item type's code.</summary>
        public string toAlphaCode()
        {
            string occ = cardinality == StaticProperty.EMPTY ? "0" : cardinality == StaticProperty.EXACTLY_ONE ? "1" : Cardinality.getOccurrenceIndicator(cardinality);
            return cardinality == StaticProperty.EMPTY ? occ : occ + primaryType.getBasicAlphaCode();
        }

        /// <summary>The sequence type in XPath syntax, e.g. <c>xs:string?</c> or <c>empty-sequence()</c>.</summary>
        public override string ToString()
        {
            return cardinality == StaticProperty.EMPTY ? "empty-sequence()" : primaryType + Cardinality.getOccurrenceIndicator(cardinality);
        }

        /// <summary>The sequence type as written in exported code: item types by EQName (a function type in parentheses).</summary>
        public string toExportString() => cardinality == StaticProperty.EMPTY ? "empty-sequence()"
            : (primaryType is FunctionItemType && Cardinality.getOccurrenceIndicator(cardinality).Length > 0
                ? "(" + primaryType.toExportString() + ")" : primaryType.toExportString()) + Cardinality.getOccurrenceIndicator(cardinality);
    }
}
