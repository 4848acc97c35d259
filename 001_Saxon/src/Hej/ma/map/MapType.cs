namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>The item type map(K, V): maps whose keys are all instances of K and values all instances of V.</summary>
    public class MapType : FunctionItemType
    {
        public static readonly MapType ANY_MAP_TYPE = new MapType(BuiltInAtomicType.ANY_ATOMIC, SequenceType.ANY_SEQUENCE);

        private readonly PlainType keyType;
        private readonly SequenceType valueType;

        public MapType(PlainType keyType, SequenceType valueType)
        {
            this.keyType = keyType;
            this.valueType = valueType;
        }

        public SequenceType getValueType() => valueType;

        public Genre getGenre() => Genre.MAP;

        public UType getUType() => UType.MAP;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public virtual bool matches(Item item) => item is MapItem map && (this == ANY_MAP_TYPE || map.conforms(keyType, valueType));

        public ItemType getPrimitiveItemType() => ANY_MAP_TYPE;

        public int getPrimitiveType() => -1;

        /// <summary>Null: maps cannot be atomized.</summary>
        public PlainType getAtomizedItemType() => null;

        public double getDefaultPriority() => this == ANY_MAP_TYPE ? -1.0 / 3 : 0.5;

        public string getBasicAlphaCode() => "FM";

        public virtual string toExportString() => ToString();

        /// <summary>Used as a function, a map takes one key.</summary>
        public SequenceType[] getArgumentTypes() => new SequenceType[] { SequenceType.SINGLE_ATOMIC };

        /// <summary>Looking up an absent key gives the empty sequence, so the result may be empty whatever V is.</summary>
        public SequenceType getResultType() =>
            SequenceType.makeSequenceType(valueType.getPrimaryType(), valueType.getCardinality() | StaticProperty.ALLOWS_ZERO);

        public override string ToString() =>
            this == ANY_MAP_TYPE ? "map(*)" : "map(" + keyType.toExportString() + ", " + valueType + ")";

        public override bool Equals(object obj) =>
            obj is MapType other && keyType.Equals(other.keyType) && valueType.getCardinality() == other.valueType.getCardinality()
            && valueType.getPrimaryType().Equals(other.valueType.getPrimaryType());

        public override int GetHashCode() => keyType.GetHashCode() ^ valueType.getPrimaryType().GetHashCode() ^ valueType.getCardinality();
    }
}
