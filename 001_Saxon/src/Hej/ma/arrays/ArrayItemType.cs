namespace Saxon.Hej.ma.arrays
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>The item type array(T): arrays whose members are all instances of the sequence type T.</summary>
    public class ArrayItemType : FunctionItemType
    {
        public static readonly ArrayItemType ANY_ARRAY_TYPE = new ArrayItemType(SequenceType.ANY_SEQUENCE);

        public static readonly SequenceType SINGLE_ARRAY = SequenceType.one(ANY_ARRAY_TYPE);

        private readonly SequenceType memberType;

        public ArrayItemType(SequenceType memberType)
        {
            this.memberType = memberType;
        }

        public SequenceType getMemberType() => memberType;

        public Genre getGenre() => Genre.ARRAY;

        public UType getUType() => UType.ARRAY;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public bool matches(Item item)
        {
            if (!(item is ArrayItem array))
            {
                return false;
            }
            // This is a reference comparison. Another instance built from ANY_SEQUENCE skips the
            // shortcut, but it still checks each member against the same type.
            if (this == ANY_ARRAY_TYPE)
            {
                return true;
            }
            // An empty array matches every array type.
            foreach (GroundedValue member in array.members())
            {
                if (!memberType.matches(member, null))
                {
                    return false;
                }
            }
            return true;
        }

        public ItemType getPrimitiveItemType() => ANY_ARRAY_TYPE;

        public int getPrimitiveType() => -1;

        /// <summary>Atomizing an array atomizes its members.</summary>
        public PlainType getAtomizedItemType() => memberType.getPrimaryType().getAtomizedItemType();

        /// <summary>
        /// array(*) gets -1/3 (about -0.333) and every narrower array type gets 0.5, so among
        /// patterns the narrower type is preferred.
        /// </summary>
        public double getDefaultPriority() => this == ANY_ARRAY_TYPE ? -1.0 / 3 : 0.5;

        public string getBasicAlphaCode() => "FA";

        public string toExportString() => ToString();

        /// <summary>Used as a function, an array takes one integer position.</summary>
        public SequenceType[] getArgumentTypes() => new SequenceType[] { SequenceType.SINGLE_INTEGER };

        public SequenceType getResultType() => memberType;

        public override string ToString() => this == ANY_ARRAY_TYPE ? "array(*)" : "array(" + memberType + ")";

        /// <summary>
        /// Equality compares the primary type and cardinality of the member type, not the instance.
        /// GetHashCode below uses the same two parts, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is ArrayItemType other && memberType.getCardinality() == other.memberType.getCardinality()
            && memberType.getPrimaryType().Equals(other.memberType.getPrimaryType());

        public override int GetHashCode() => memberType.getPrimaryType().GetHashCode() ^ memberType.getCardinality();
    }
}
