namespace Saxon.Hej.value
{
    using System;
    using System.Globalization;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Singulink.Numerics;

    /// <summary>An xs:float value.</summary>
    public sealed class FloatValue : NumericValue
    {
        public static readonly FloatValue NaN = new FloatValue(float.NaN);

        private readonly float value;

        public FloatValue(float value)
        {
            this.value = value;
            typeLabel = BuiltInAtomicType.FLOAT;
        }

        private FloatValue(float value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public override float getFloatValue() => value;

        /// <summary>
        /// Widening float to double is exact.
        /// </summary>
        public override double getDoubleValue() => value;

        /// <summary>
        /// The conversion goes through the float's own shortest digits, so 0.1f gives 0.1 rather
        /// than the longer expansion of its double widening. NaN and the infinities are handed to
        /// DoubleValue.
        /// </summary>
        public override BigDecimal getDecimalValue() => float.IsNaN(value) || float.IsInfinity(value) ? new DoubleValue(value).getDecimalValue() :
            ((BigDecimalValue)BigDecimalValue.makeDecimalValue(DoubleValue.formatDouble(value.ToString("R", CultureInfo.InvariantCulture), value, false), true).asAtomic()).getDecimalValue();

        public override long longValue() => (long)value;

        public override bool isNaN() => float.IsNaN(value);

        /// <summary>
        /// Math.Sign throws on NaN, so NaN is reported as 0 here.
        /// </summary>
        public override int signum() => float.IsNaN(value) ? 0 : Math.Sign(value);

        public override bool isWholeNumber() => value == Math.Floor(value) && !float.IsInfinity(value);

        public override NumericValue negate() => new FloatValue(-value);

        public override NumericValue floor() => new FloatValue(MathF.Floor(value));

        public override NumericValue ceiling() => new FloatValue(MathF.Ceiling(value));

        public override NumericValue abs() => new FloatValue(Math.Abs(value));

        /// <summary>
        /// The value is rounded as a double and then narrowed back; because the widening is exact,
        /// the rules match xs:double.
        /// </summary>
        public override NumericValue round(int scale) => new FloatValue((float)DoubleValue.roundDouble(value, scale));

        /// <summary>
        /// "R" on a float gives the float's shortest digits, so 0.1f prints as 0.1.
        /// </summary>
        public override UnicodeString getUnicodeStringValue() =>
            new Twine8(DoubleValue.formatDouble(value.ToString("R", CultureInfo.InvariantCulture), value, false));

        public override UnicodeString getCanonicalLexicalRepresentation() =>
            new Twine8(DoubleValue.formatDouble(value.ToString("R", CultureInfo.InvariantCulture), value, true));

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new FloatValue(value, typeLabel);

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.FLOAT;
    }
}
