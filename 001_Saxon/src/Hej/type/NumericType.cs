namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>The type xs:numeric: the union of xs:double, xs:float and xs:decimal.</summary>
    public sealed class NumericType : PlainType
    {
        private static readonly NumericType INSTANCE = new NumericType();

        private NumericType() { }

        public static NumericType getInstance() => INSTANCE;

        /// <summary>True if every instance of the type is numeric.</summary>
        public static bool isNumericType(ItemType type) => type.getUType().overlaps(UType.NUMERIC) && UType.NUMERIC.subsumes(type.getUType());

        public Genre getGenre() => Genre.ATOMIC;

        public UType getUType() => UType.NUMERIC;

        public bool isAtomicType() => false;

        public bool isPlainType() => true;

        /// <summary>
        /// Accepts any numeric value, including values of types derived from the three members.
        /// </summary>
        public bool matches(Item item) => item is NumericValue;

        public ItemType getPrimitiveItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public int getPrimitiveType() => StandardNames.XS_ANY_ATOMIC_TYPE;

        public PlainType getAtomizedItemType() => this;

        /// <summary>
        /// A new list on each call, in the order double, float, decimal.
        /// </summary>
        public IList<PlainType> getPlainMemberTypes() => new List<PlainType> { BuiltInAtomicType.DOUBLE, BuiltInAtomicType.FLOAT, BuiltInAtomicType.DECIMAL };

        public double getDefaultPriority() => 0;

        public string getBasicAlphaCode() => "A";

        public string toExportString() => "xs:numeric";

        public override string ToString() => "xs:numeric";
    }
}
