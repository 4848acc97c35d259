namespace Saxon.Hej.value
{
    using System.Numerics;
    using Saxon.Ejava.lang;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An integer value that fits in a long.</summary>
    public sealed class Int64Value : IntegerValue
    {
        /// <summary>
        /// Shared instances labelled xs:integer.
        /// </summary>
        public static readonly Int64Value MINUS_ONE = new Int64Value(-1);
        public static readonly Int64Value ZERO = new Int64Value(0);
        public static readonly Int64Value PLUS_ONE = new Int64Value(1);

        private readonly long value;

        public Int64Value(long value)
        {
            this.value = value;
            typeLabel = BuiltInAtomicType.INTEGER;
        }

        /// <summary>An integer labelled with a subtype; if check is set, the value must be in the built-in type's range.</summary>
        public Int64Value(long value, BuiltInAtomicType typeLabel, bool check)
        {
            // The range is checked only when asked. The other constructor and makeDerived never
            // check it.
            if (check && !checkRange(value, typeLabel))
            {
                throw new IllegalArgumentException("Integer value " + value + " is out of range for " + typeLabel.getDisplayName());
            }
            this.value = value;
            this.typeLabel = typeLabel;
        }

        /// <summary>
        /// No range check, so the caller must ensure the value fits the label.
        /// </summary>
        public Int64Value(long value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public new static Int64Value makeIntegerValue(long value) => new Int64Value(value);

        /// <summary>An integer labelled with a subtype, without checking the range.</summary>
        public static Int64Value makeDerived(long value, AtomicType type) => new Int64Value(value, type);

        public override long longValue() => value;

        public override BigInteger asBigInteger() => value;

        public override double getDoubleValue() => value;

        public override int signum() => value.CompareTo(0L);

        /// <summary>
        /// -long.MinValue does not fit a long, so that one case goes through BigInteger and gives
        /// 9223372036854775808 as a BigIntegerValue.
        /// </summary>
        public override NumericValue negate() => value == long.MinValue ? makeIntegerValue(-(BigInteger)value) : new Int64Value(-value);

        /// <summary>
        /// A non-negative value returns itself and keeps its type label. A negative one comes back
        /// labelled xs:integer.
        /// </summary>
        public override NumericValue abs() => value >= 0 ? this : negate();

        /// <summary>
        /// Invariant culture keeps the minus sign and digits the same on every machine.
        /// </summary>
        public override UnicodeString getUnicodeStringValue() => new Twine8(value.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new Int64Value(value, typeLabel);

        /// <summary>
        /// Two longs are compared directly. Any other pairing goes to the base comparison.
        /// </summary>
        public override int compareTo(NumericValue other) => other is Int64Value i ? value.CompareTo(i.value) : base.compareTo(other);
    }
}
