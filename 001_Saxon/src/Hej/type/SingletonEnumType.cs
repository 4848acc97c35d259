namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>The enumeration type enum("v") with one value: the xs:string values equal (by codepoints) to v.</summary>
    public class SingletonEnumType : PlainType
    {
        private readonly UnicodeString value;

        public SingletonEnumType(UnicodeString value)
        {
            this.value = value;
        }

        /// <summary>The one value of the type, as a string.</summary>
        public StringValue getInstance() => new StringValue(value);

        public IList<PlainType> getPlainMemberTypes() => new PlainType[] { this };

        public Genre getGenre() => Genre.ATOMIC;

        public UType getUType() => UType.STRING;

        public bool isAtomicType() => false;

        public bool isPlainType() => true;

        /// <summary>
        /// Only string-family atomic values can match, and they must match by exact codepoint
        /// equality with no collation.
        /// </summary>
        public bool matches(Item item) =>
            item is AtomicValue av && UType.STRING.subsumes(av.getUType()) && av.getUnicodeStringValue().Equals(value);

        public ItemType getPrimitiveItemType() => BuiltInAtomicType.STRING;

        public int getPrimitiveType() => StandardNames.XS_STRING;

        public PlainType getAtomizedItemType() => this;

        public double getDefaultPriority() => 0;

        public string getBasicAlphaCode() => "AS";

        public string toExportString() => "enum(" + quote(value.ToString()) + ")";

        /// <summary>
        /// Doubles embedded quotes, so a"b is written as "a""b".
        /// </summary>
        internal static string quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Equality is by value, so two separately built enum("x") types are equal. GetHashCode
        /// uses the same value, which keeps hashing consistent with Equals.
        /// </summary>
        public override bool Equals(object obj) => obj is SingletonEnumType other && other.value.Equals(value);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => toExportString();
    }
}
