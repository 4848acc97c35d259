namespace Saxon.Hej.value
{
    using System;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>An xs:base64Binary value.</summary>
    public class Base64BinaryValue : BinaryValue
    {
        public Base64BinaryValue(byte[] value) : this(value, BuiltInAtomicType.BASE64_BINARY) { }

        /// <summary>
        /// Keeps the given array as is, so a copyAsSubType copy shares its bytes with the source.
        /// </summary>
        private Base64BinaryValue(byte[] value, AtomicType typeLabel)
        {
            binaryValue = value;
            this.typeLabel = typeLabel;
        }

        /// <summary>Parse base64 text (whitespace ignored); throws XPathException (FORG0001) if invalid.</summary>
        public Base64BinaryValue(UnicodeString s)
        {
            // Only space, tab, LF and CR are removed before decoding. Anything else goes to
            // Convert.FromBase64String, whose FormatException is reported as FORG0001.
            string str = s.ToString().Replace(" ", "").Replace("\t", "").Replace("\n", "").Replace("\r", "");
            try
            {
                binaryValue = Convert.FromBase64String(str);
            }
            catch (FormatException)
            {
                // The message quotes the input as given, not the stripped string.
                throw new XPathException("Invalid base64 value " + Err.wrap(s.ToString(), Err.VALUE), "FORG0001");
            }
            typeLabel = BuiltInAtomicType.BASE64_BINARY;
        }

        /// <summary>
        /// Output is re-encoded from the bytes, so the input's whitespace and layout are not kept.
        /// </summary>
        public override UnicodeString getUnicodeStringValue() => new Twine8(Convert.ToBase64String(binaryValue));

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.BASE64_BINARY;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new Base64BinaryValue(binaryValue, typeLabel);
    }
}
