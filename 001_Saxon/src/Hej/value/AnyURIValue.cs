namespace Saxon.Hej.value
{
    using System;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An xs:anyURI value. Any string is accepted (as in XSD 1.1); it compares as a string.</summary>
    public class AnyURIValue : StringValue
    {
        public AnyURIValue(UnicodeString value) : base(value, BuiltInAtomicType.ANY_URI) { }

        public AnyURIValue(string value) : this(StringView.tidy(value ?? "")) { }

        private AnyURIValue(UnicodeString value, AtomicType typeLabel) : base(value, typeLabel) { }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.ANY_URI;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new AnyURIValue(value, typeLabel);

        /// <summary>Decode %HH escapes (as UTF-8 octets) in a URI or part of one.</summary>
        public static string decode(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s);
        }
    }
}
