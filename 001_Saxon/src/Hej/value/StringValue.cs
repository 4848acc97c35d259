namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.z;
    using Saxon.Hej.type;

    /// <summary>An atomic value of type xs:string or a type derived from it; also the base of xs:untypedAtomic and xs:anyURI values.</summary>
    public class StringValue : AtomicValue
    {
        public static readonly StringValue EMPTY_STRING = new StringValue(EmptyUnicodeString.getInstance());

        protected readonly UnicodeString value;

        public StringValue(UnicodeString value) : this(value, BuiltInAtomicType.STRING) { }

        public StringValue(string value) : this(StringView.tidy(value)) { }

        public StringValue(string value, AtomicType typeLabel) : this(StringView.tidy(value), typeLabel) { }

        public StringValue(UnicodeString value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public static StringValue makeStringValue(string value) => string.IsNullOrEmpty(value) ? EMPTY_STRING : new StringValue(value);

        public static StringValue makeStringValue(UnicodeString value) => value == null || value.isEmpty() ? EMPTY_STRING : new StringValue(value);

        /// <summary>A string value from a string known to hold only characters of the Basic Multilingual Plane.</summary>
        public static StringValue bmp(string value) => new StringValue(BMPString.of(value));

        public static UntypedAtomicValue makeUntypedAtomic(UnicodeString value) => new UntypedAtomicValue(value);

        public override UnicodeString getUnicodeStringValue() => value;

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.STRING;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new StringValue(value, typeLabel);

        /// <summary>The length in characters (code points).</summary>
        public int length32() => value.length32();

        public bool isEmpty() => value.isEmpty();

        /// <summary>The characters of the string as a sequence of xs:integer code points, produced on demand.</summary>
        public SequenceIterator iterateCharacters() => new CodePointIterator(value.codePoints());

        private sealed class CodePointIterator : SequenceIterator
        {
            private readonly IntIterator codePoints;

            public CodePointIterator(IntIterator codePoints)
            {
                this.codePoints = codePoints;
            }

            public Item next() => codePoints.hasNext() ? Int64Value.makeIntegerValue(codePoints.next()) : null;
        }

        public override bool effectiveBooleanValue() => !value.isEmpty();

        /// <summary>Equal if both are string-like values with the same code points (xs:string, xs:anyURI and xs:untypedAtomic compare as strings).</summary>
        public override bool Equals(object other) => other is StringValue s && value.Equals(s.value);

        public override int GetHashCode() => value.GetHashCode();

        public override Saxon.Hej.expr.sort.AtomicMatchKey getXPathMatchKey(Saxon.Hej.lib.StringCollator collator, int implicitTimezone, int languageVersion)
        {
            return (collator ?? Saxon.Hej.expr.sort.CodepointCollator.getInstance()).getCollationKey(value);
        }
    }
}
