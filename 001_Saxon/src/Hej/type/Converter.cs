namespace Saxon.Hej.type
{
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// Converts atomic values from one type to another following the casting rules of XPath.
    /// A converter is chosen for a source and target type (see ConversionRules.getConverter),
    /// then applied to values.
    /// </summary>
    public abstract class Converter
    {
        private readonly ConversionRules conversionRules;

        protected Converter() { }

        protected Converter(ConversionRules rules)
        {
            conversionRules = rules;
        }

        public ConversionRules getConversionRules() => conversionRules;

        /// <summary>Convert a value; the result is the converted value or a ValidationFailure.</summary>
        public abstract ConversionResult convert(AtomicValue input);

        /// <summary>Cast a value to a type; throws XPathException (XPTY0004) if the cast is never allowed, or the failure if it fails.</summary>
        public static AtomicValue convert(AtomicValue value, AtomicType targetType, ConversionRules rules)
        {
            Converter converter = rules.getConverter(value.getItemType(), targetType);
            if (converter == null)
            {
                throw new XPathException("Cannot convert a value of type " + value.getItemType().getDisplayName() +
                    " to " + targetType.getDisplayName(), "XPTY0004");
            }
            return converter.convert(value).asAtomic();
        }

        /// <summary>The converter between two distinct primitive types other than from or to strings, or null if not castable.</summary>
        internal static Converter getPrimitiveConverter(BuiltInAtomicType from, BuiltInAtomicType to, ConversionRules rules)
        {
            bool fromNumeric = from == BuiltInAtomicType.DOUBLE || from == BuiltInAtomicType.FLOAT ||
                               from == BuiltInAtomicType.DECIMAL || from == BuiltInAtomicType.INTEGER;
            bool fromNumericOrBoolean = fromNumeric || from == BuiltInAtomicType.BOOLEAN;
            switch (to.getFingerprint())
            {
                case Hej.om.StandardNames.XS_DOUBLE:
                    return fromNumericOrBoolean ? new NumericConverter(to) : null;
                case Hej.om.StandardNames.XS_FLOAT:
                    return fromNumericOrBoolean ? new NumericConverter(to) : null;
                case Hej.om.StandardNames.XS_DECIMAL:
                    return fromNumericOrBoolean ? new NumericConverter(to) : null;
                case Hej.om.StandardNames.XS_INTEGER:
                    return fromNumericOrBoolean ? new NumericConverter(to) : null;
                case Hej.om.StandardNames.XS_BOOLEAN:
                    return fromNumeric ? new NumericToBoolean() : null;
                case Hej.om.StandardNames.XS_HEX_BINARY:
                    return from == BuiltInAtomicType.BASE64_BINARY ? new BinaryConverter(to) : null;
                case Hej.om.StandardNames.XS_BASE64_BINARY:
                    return from == BuiltInAtomicType.HEX_BINARY ? new BinaryConverter(to) : null;
                case Hej.om.StandardNames.XS_DATE_TIME:
                    return from == BuiltInAtomicType.DATE ? new CalendarConverter(to) : null;
                case Hej.om.StandardNames.XS_TIME:
                    return from == BuiltInAtomicType.DATE_TIME ? new CalendarConverter(to) : null;
                case Hej.om.StandardNames.XS_DATE:
                case Hej.om.StandardNames.XS_G_YEAR:
                case Hej.om.StandardNames.XS_G_YEAR_MONTH:
                case Hej.om.StandardNames.XS_G_MONTH:
                case Hej.om.StandardNames.XS_G_MONTH_DAY:
                case Hej.om.StandardNames.XS_G_DAY:
                    return from == BuiltInAtomicType.DATE_TIME || from == BuiltInAtomicType.DATE ? new CalendarConverter(to) : null;
                default:
                    return null;
            }
        }

        /// <summary>Casts an xs:dateTime or xs:date to another date/time type: the fields the target has, and the timezone.</summary>
        public sealed class CalendarConverter : Converter
        {
            private readonly BuiltInAtomicType target;

            public CalendarConverter(BuiltInAtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                DateTimeValue dt = ((CalendarValue)input).toDateTime();
                int tz = dt.getTimezoneInMinutes();
                switch (target.getFingerprint())
                {
                    case Hej.om.StandardNames.XS_DATE_TIME:
                        return dt;
                    case Hej.om.StandardNames.XS_TIME:
                        return dt.toTime();
                    case Hej.om.StandardNames.XS_DATE:
                        return dt.toDate();
                    case Hej.om.StandardNames.XS_G_YEAR:
                        return new GYearValue(dt.getYear(), tz);
                    case Hej.om.StandardNames.XS_G_YEAR_MONTH:
                        return new GYearMonthValue(dt.getYear(), dt.getMonth(), tz);
                    case Hej.om.StandardNames.XS_G_MONTH:
                        return new GMonthValue(dt.getMonth(), tz);
                    case Hej.om.StandardNames.XS_G_MONTH_DAY:
                        return new GMonthDayValue(dt.getMonth(), dt.getDay(), tz);
                    default:
                        return new GDayValue(dt.getDay(), tz);
                }
            }
        }

        /// <summary>Casts any duration to xs:dayTimeDuration or xs:yearMonthDuration, dropping the part the target lacks.</summary>
        public sealed class DurationConverter : Converter
        {
            private readonly BuiltInAtomicType target;

            public DurationConverter(BuiltInAtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                DurationValue d = (DurationValue)input;
                return target == BuiltInAtomicType.DAY_TIME_DURATION
                    ? new DayTimeDurationValue(d.signum() < 0, System.Math.Abs(d.signedSeconds()), System.Math.Abs(d.signedNanoseconds()))
                    : (ConversionResult)new YearMonthDurationValue(d.signedMonths());
            }
        }

        /// <summary>Returns the value unchanged.</summary>
        public sealed class IdentityConverter : Converter
        {
            public static readonly IdentityConverter INSTANCE = new IdentityConverter();

            public override ConversionResult convert(AtomicValue input) => input;
        }

        /// <summary>Relabels a value of a derived type with one of its supertypes.</summary>
        public sealed class UpCastingConverter : Converter
        {
            private readonly AtomicType target;

            public UpCastingConverter(AtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input) => input.copyAsSubType(target);
        }

        /// <summary>
        /// Converts a value of a primitive type to a type derived from it, checking the value
        /// against the derived type's constraints.
        /// </summary>
        public sealed class DownCastingConverter : Converter
        {
            private readonly AtomicType target;

            public DownCastingConverter(AtomicType target, ConversionRules rules) : base(rules)
            {
                this.target = target;
            }

            public AtomicType getTargetType() => target;

            public override ConversionResult convert(AtomicValue input) => convert(input, input.getCanonicalLexicalRepresentation());

            /// <summary>Convert, knowing the lexical form the value was parsed from (facets such as pattern test it).</summary>
            public ConversionResult convert(AtomicValue input, UnicodeString lexicalForm)
            {
                ValidationFailure f = target.validate(input, lexicalForm, getConversionRules());
                return f ?? (ConversionResult)input.copyAsSubType(target);
            }
        }

        /// <summary>Applies one converter, then another to its result.</summary>
        public sealed class TwoPhaseConverter : Converter
        {
            private readonly Converter phaseOne;
            private readonly Converter phaseTwo;

            public TwoPhaseConverter(Converter phaseOne, Converter phaseTwo)
            {
                this.phaseOne = phaseOne;
                this.phaseTwo = phaseTwo;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                ConversionResult r = phaseOne.convert(input);
                return r is AtomicValue av ? phaseTwo.convert(av) : r;
            }
        }

        /// <summary>Casts any atomic value to xs:string or xs:untypedAtomic, via its string value.</summary>
        public sealed class ToStringConverter : Converter
        {
            private readonly BuiltInAtomicType target;

            public ToStringConverter(BuiltInAtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                UnicodeString s = input.getUnicodeStringValue();
                return target == BuiltInAtomicType.UNTYPED_ATOMIC ? new UntypedAtomicValue(s) : new StringValue(s);
            }
        }

        /// <summary>Casts between the numeric types, and from xs:boolean to a numeric type.</summary>
        public sealed class NumericConverter : Converter
        {
            private readonly BuiltInAtomicType target;

            public NumericConverter(BuiltInAtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                NumericValue n = input is BooleanValue b ? (NumericValue)Int64Value.makeIntegerValue(b.getBooleanValue() ? 1 : 0) : (NumericValue)input;
                switch (target.getFingerprint())
                {
                    case Hej.om.StandardNames.XS_DOUBLE:
                        return new DoubleValue(n.getDoubleValue());
                    case Hej.om.StandardNames.XS_FLOAT:
                        return new FloatValue(n.getFloatValue());
                    case Hej.om.StandardNames.XS_DECIMAL:
                        if ((n is DoubleValue || n is FloatValue) && (n.isNaN() || double.IsInfinity(n.getDoubleValue())))
                        {
                            return BigDecimalValue.fromDouble(n.getDoubleValue());
                        }
                        return new BigDecimalValue(n.getDecimalValue());
                    default:
                        if (n is DoubleValue || n is FloatValue)
                        {
                            return IntegerValue.fromDouble(n.getDoubleValue());
                        }
                        return IntegerValue.makeIntegerValue((System.Numerics.BigInteger)n.getDecimalValue());
                }
            }
        }

        /// <summary>Casts a numeric value to xs:boolean: false for zero and NaN, true otherwise.</summary>
        public sealed class NumericToBoolean : Converter
        {
            public override ConversionResult convert(AtomicValue input) => BooleanValue.get(((NumericValue)input).effectiveBooleanValue());
        }

        /// <summary>Casts between xs:hexBinary and xs:base64Binary, keeping the octets.</summary>
        public sealed class BinaryConverter : Converter
        {
            private readonly BuiltInAtomicType target;

            public BinaryConverter(BuiltInAtomicType target)
            {
                this.target = target;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                byte[] octets = ((BinaryValue)input).getBinaryValue();
                return target == BuiltInAtomicType.HEX_BINARY ? new HexBinaryValue(octets) : (AtomicValue)new Base64BinaryValue(octets);
            }
        }
    }
}
