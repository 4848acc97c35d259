namespace Saxon.Hej.functions
{
    using System.Numerics;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Impl.Helpers;
    using Singulink.Numerics;

    /// <summary>
    /// fn:round: round a number to a precision (default 0 decimal places) by a rounding mode (default half-to-ceiling),
    /// keeping its numeric type.
    /// </summary>
    public class Round : SystemFunction
    {
        /// <summary>The rounding modes of fn:round's third argument.</summary>
        public enum RoundingRule
        {
            FLOOR, CEILING, TOWARD_ZERO, AWAY_FROM_ZERO, HALF_TO_FLOOR, HALF_TO_CEILING, HALF_TOWARD_ZERO, HALF_AWAY_FROM_ZERO, HALF_TO_EVEN
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // An empty first argument gives an empty result.
            if (!(arguments[0].head() is NumericValue val))
            {
                return EmptySequence.getInstance();
            }
            // An absent or empty precision means 0 decimal places.
            long precision = arguments.Length > 1 && arguments[1].head() is NumericValue p ? p.longValue() : 0;
            RoundingRule rule = RoundingRule.HALF_TO_CEILING;
            // An absent or empty mode leaves the default HALF_TO_CEILING in place.
            if (arguments.Length > 2 && arguments[2].head() is Item mode)
            {
                rule = parseRule(mode.getStringValue());
            }
            return round(val, precision, rule);
        }

        private static RoundingRule parseRule(string mode)
        {
            // Mode names are matched exactly, so any other string, including a different case,
            // raises XPTY0004.
            switch (mode)
            {
                case "floor": return RoundingRule.FLOOR;
                case "ceiling": return RoundingRule.CEILING;
                case "toward-zero": return RoundingRule.TOWARD_ZERO;
                case "away-from-zero": return RoundingRule.AWAY_FROM_ZERO;
                case "half-to-floor": return RoundingRule.HALF_TO_FLOOR;
                case "half-to-ceiling": return RoundingRule.HALF_TO_CEILING;
                case "half-toward-zero": return RoundingRule.HALF_TOWARD_ZERO;
                case "half-away-from-zero": return RoundingRule.HALF_AWAY_FROM_ZERO;
                case "half-to-even": return RoundingRule.HALF_TO_EVEN;
                default: throw new XPathException("Unknown rounding mode '" + mode + "'", "XPTY0004");
            }
        }

        /// <summary>Round <paramref name="val"/> to <paramref name="precision"/> decimal places (negative: to tens, hundreds...) by the rule.</summary>
        public static NumericValue round(NumericValue val, long precision, RoundingRule rule)
        {
            // The precision is clamped to the range -10000 to 10000 so that it fits an int. 2^40
            // becomes 10000.
            int scale = (int)global::System.Math.Max(-10000, global::System.Math.Min(10000, precision));
            if (val is IntegerValue iv)
            {
                // An integer with a scale of 0 or more is already exact. A negative scale rounds
                // through a decimal, so 1250 at -2 with half-to-ceiling gives 1300.
                return scale >= 0 ? IntegerValue.makeIntegerValue(iv.asBigInteger()) : IntegerValue.makeIntegerValue((BigInteger)BigDecimalUtils.Round(new BigDecimal(iv.asBigInteger(), 0), scale, rule));
            }
            if (val is DecimalValue)
            {
                return new BigDecimalValue(BigDecimalUtils.Round(val.getDecimalValue(), scale, rule));
            }
            double d = val.getDoubleValue();
            // NaN, the infinities and both zeros are returned as they are.
            if (double.IsNaN(d) || double.IsInfinity(d) || d == 0)
            {
                return val;
            }
            // A double or float is rounded on its decimal form, and the result is converted back
            // to double.
            double r = (double)BigDecimalUtils.Round(val.getDecimalValue(), scale, rule);
            // A negative value that rounds to zero keeps its sign, so -0.4 gives -0.0.
            if (r == 0 && d < 0)
            {
                r = -0.0;
            }
            // A float input gives a float result, so the numeric type is kept.
            return val is FloatValue ? new FloatValue((float)r) : (NumericValue)new DoubleValue(r);
        }
    }
}
