namespace Saxon.Hej.value
{
    using System.Numerics;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An integer value of any size (normally one outside the range of a long).</summary>
    public sealed class BigIntegerValue : IntegerValue
    {
        private readonly BigInteger value;

        /// <summary>
        /// New values are labelled xs:integer; the private constructor keeps a given label for
        /// copyAsSubType.
        /// </summary>
        public BigIntegerValue(BigInteger value)
        {
            this.value = value;
            typeLabel = BuiltInAtomicType.INTEGER;
        }

        private BigIntegerValue(BigInteger value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public override BigInteger asBigInteger() => value;

        /// <summary>
        /// Keeps only the low 64 bits in two's complement: 2^64 + 5 gives 5, and -1 stays -1.
        /// </summary>
        public override long longValue() => unchecked((long)(ulong)(value & ulong.MaxValue));

        public override double getDoubleValue() => (double)value;

        public override int signum() => value.Sign;

        public override NumericValue negate() => makeIntegerValue(-value);

        /// <summary>
        /// Zero and positive values return this instance, keeping its type label.
        /// </summary>
        public override NumericValue abs() => value.Sign >= 0 ? this : negate();

        public override UnicodeString getUnicodeStringValue() => new Twine8(value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new BigIntegerValue(value, typeLabel);
    }
}
