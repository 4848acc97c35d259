namespace Saxon.Hej.value
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An xs:boolean value; the two instances are TRUE and FALSE.</summary>
    public sealed class BooleanValue : AtomicValue
    {
        /// <summary>
        /// Shared instances; copyAsSubType makes new ones, so a comparison by reference with TRUE
        /// or FALSE misses relabelled copies.
        /// </summary>
        public static readonly BooleanValue TRUE = new BooleanValue(true, BuiltInAtomicType.BOOLEAN);
        public static readonly BooleanValue FALSE = new BooleanValue(false, BuiltInAtomicType.BOOLEAN);

        private readonly bool value;

        private BooleanValue(bool value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public static BooleanValue get(bool value) => value ? TRUE : FALSE;

        /// <summary>Parse "true", "false", "1" or "0" (whitespace ignored); a ValidationFailure otherwise.</summary>
        public static ConversionResult fromString(UnicodeString s)
        {
            // Exactly four forms are accepted after trimming, and case matters: "TRUE" fails.
            switch (Whitespace.trim(s).ToString())
            {
                case "true":
                case "1":
                    return TRUE;
                case "false":
                case "0":
                    return FALSE;
                default:
                    // The message quotes the untrimmed input.
                    return new ValidationFailure("The string " + Hej.trans.Err.wrap(s.ToString(), Hej.trans.Err.VALUE) + " cannot be cast to a boolean");
            }
        }

        public bool getBooleanValue() => value;

        public override bool effectiveBooleanValue() => value;

        public override UnicodeString getUnicodeStringValue() => new Twine8(value ? "true" : "false");

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.BOOLEAN;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new BooleanValue(value, typeLabel);

        /// <summary>
        /// Compares the flag only and ignores the type label, so a relabelled copy equals TRUE or
        /// FALSE.
        /// </summary>
        public override bool Equals(object other) => other is BooleanValue b && b.value == value;

        public override int GetHashCode() => value ? 1 : 0;
    }
}
