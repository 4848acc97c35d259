namespace Saxon.Hej.value
{
    using System;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>An xs:hexBinary value; its string form uses upper-case hex digits.</summary>
    public class HexBinaryValue : BinaryValue
    {
        public HexBinaryValue(byte[] value) : this(value, BuiltInAtomicType.HEX_BINARY) { }

        /// <summary>
        /// Keeps a reference to the given array without copying it, so copyAsSubType shares its
        /// bytes with the original.
        /// </summary>
        private HexBinaryValue(byte[] value, AtomicType typeLabel)
        {
            binaryValue = value;
            this.typeLabel = typeLabel;
        }

        /// <summary>Parse a hex string (whitespace around it ignored); throws XPathException (FORG0001) if invalid.</summary>
        public HexBinaryValue(UnicodeString s)
        {
            string str = Whitespace.trim(s).ToString();
            // Each byte needs two digits, so an odd length is rejected before decoding. An empty
            // string gives a zero-length array.
            if (str.Length % 2 != 0)
            {
                throw new XPathException("A hexBinary value must contain an even number of characters", "FORG0001");
            }
            binaryValue = new byte[str.Length / 2];
            for (int i = 0; i < binaryValue.Length; i++)
            {
                // check throws before FromHex sees a non-hex character. Both letter cases are
                // accepted, for example "3f" gives 3*16+15 = 63.
                int hi = Uri.FromHex(check(str[2 * i])), lo = Uri.FromHex(check(str[2 * i + 1]));
                binaryValue[i] = (byte)(hi * 16 + lo);
            }
            typeLabel = BuiltInAtomicType.HEX_BINARY;
        }

        private static char check(char c)
        {
            if (!Uri.IsHexDigit(c))
            {
                throw new XPathException("Invalid hexadecimal digit '" + c + "'", "FORG0001");
            }
            return c;
        }

        /// <summary>
        /// Convert.ToHexString writes upper-case digits, so the input "3f" comes back as "3F".
        /// </summary>
        public override UnicodeString getUnicodeStringValue() => new Twine8(Convert.ToHexString(binaryValue));

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.HEX_BINARY;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new HexBinaryValue(binaryValue, typeLabel);
    }
}
