using System;
using System.Globalization;
using Singulink.Numerics;
using Saxon.Hej.functions;
using static System.MemoryExtensions;
using System.Numerics;
using Saxon.Ejava.lang;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Impl.Helpers
{
    public class BigDecimalUtils
    {
        private static Shape quotientAndRemainder = new Shape(
            new UnicodeString[]{ new Twine8("quotient"), new Twine8("remainder") });

        /// <summary>
        /// The minimum scale for any DecimalValue that has been created or read in. Scales outside this range
        /// will need to be adjusted to avoid exceptions in the BigDecimal.
        /// </summary>
        private const int MIN_SCALE = -100;

        /// <summary>
        /// The maximum scale for any DecimalValue that has been created or read in. Scales outside this range
        /// will need to be adjusted to avoid exceptions in the BigDecimal.
        /// </summary>
        private const int MAX_SCALE = 100;

        /// <summary>
        /// Return the BigDecimal corresponding to the specified long value.
        /// </summary>
        public static BigDecimal ValueOf(long val)
        {
            return val;
        }

        /**
         * Return the BigDecimal corresponding to a given double value, unless the value is infinity or NaN
         * @param val the specified double value
         * @return the equivalent BigDecimal
         * @throws NumberFormatException if the value is infinity or NaN
         */
        public static BigDecimal ValueOf(double val)
        {
            // Roundtrip gives the shortest decimal that converts back to the same double, so 0.1
            // stays 0.1.
            return BigDecimal.FromDouble(val, FloatConversion.Roundtrip);
        }

        /**
         * Return the BigDecimal corresponding to a given double value, converting the floating point
         * value to a decimal digit-by-digit
         * @param val the specified double value
         * @return the equivalent BigDecimal
         * @throws NumberFormatException if the value is infinity or NaN
         */

        public static BigDecimal ExactValueOf(double val)
        {
            // Exact gives every binary digit, so 0.1 becomes
            // 0.1000000000000000055511151231257827...
            return BigDecimal.FromDouble(val, FloatConversion.Exact);
        }

        /**
         * Return the BigDecimal corresponding to a given string representation
         * @param s the string representation of the BigDecimal
         * @return the BigDecimal
         * @throws NumberFormatException if the value is not valid as a representation of a BigDecimal
         */
        public static BigDecimal ValueOf(String s)
        {
            // NumberStyles.Number permits leading and trailing whitespace, a leading sign, group
            // separators and a decimal point, but no exponent.
            return BigDecimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /**
         * "Strip" trailing zeros from a BigDecimal, for example converting 10.50000 to 10.5
         * @param val the value to be stripped
         * @return the value with trailing zeros removed
         */
        public static BigDecimal StripTrailingZeros(BigDecimal val)
        {
            // Returns the value as it is; it relies on BigDecimal keeping no trailing zeros of its
            // own.
            return val;
        }

        /**
  * Compute the remainder of a division of one BigDecimal by another. Following
  * the XPath F&amp;O specification, the remainder has the same sign as the dividend.
  * The remainder is computed using "truncating division", as
  * "a - (idiv(a, b) * b)".
  * @param a the dividend
  * @param b the divisor
  * @return the remainder after dividing a by b
  */
        public static BigDecimal Remainder(BigDecimal a, BigDecimal b)
        {
            var quotient = Idiv(a, b);
            // With the truncating Idiv, -7 rem 2 gives -7 - (-3 * 2) = -1, taking the sign of the
            // dividend.
            return a - quotient * b;
        }

        /**
         * Divide one BigDecimal by another, returning a pair of BigDecimals: the
         * truncated quotient, and the remainder. The remainder has the same sign as
         * the dividend. The quotient is computed using "truncating division".
         * @param a the dividend
         * @param b the divisor
         * @return a pair of values, the truncated quotient, and the remainder.
         */
        public static BigDecimal[] DivideAndRemainder(BigDecimal a, BigDecimal b)
        {
            var quotient = Idiv(a, b);
            return new BigDecimal[] { quotient, a - quotient * b, };
        }

        /**
         * Divide two BigDecimals and return the quotient and the remainder.
         * @param a the dividend
         * @param b the divisor
         * @param requiredDecimalPlaces the number of decimal places
         *     required in the quotient
         * @return a map holding the quotient (a divided by b) and the remainder
         * @throws XPathException if the divisor is zero
         */
        public static MapItem DivideDecimals(DecimalValue a, DecimalValue b, int requiredDecimalPlaces)
        {
            BigDecimal aa = a.getDecimalValue();
            BigDecimal aValue = aa;
            BigDecimal bValue = b.getDecimalValue();
            BigDecimal quotient;
            try
            {
                // At least 50 places are kept before the final truncation. A zero divisor becomes
                // FOAR0001.
                quotient = BigDecimal.Divide(aValue, bValue, Math.Max(requiredDecimalPlaces, 50),
                    RoundingMode.ToZero);
            }
            catch (DivideByZeroException e)
            {
                throw new XPathException("Division by zero", "FOAR0001");
            }

            // The scale is clamped to between -100 and 100 only after dividing; a requested 200
            // places divides to 200 but rounds to 100.
            if (requiredDecimalPlaces < MIN_SCALE)
            {
                requiredDecimalPlaces = MIN_SCALE;
            }

            if (requiredDecimalPlaces > MAX_SCALE)
            {
                requiredDecimalPlaces = MAX_SCALE;
            }

            var floor = Round(quotient, requiredDecimalPlaces, Saxon.Hej.functions.Round.RoundingRule.TOWARD_ZERO);
            // The remainder is computed from the truncated quotient, so a = floor * b + remainder
            // holds exactly.
            var remainder = aa - floor * bValue;
            return new ShapedMap(quotientAndRemainder,
                new GroundedValue[] { new BigDecimalValue(floor), new BigDecimalValue(remainder) }
            );
        }

        /**
         * Perform "integer" division of one BigDecimal by another, as defined in the
         * XPath idiv specification: divide exactly and truncate the result towards zero.
         * The fractional part is simply thrown away.
         * @param a the dividend
         * @param b the divisor
         * @return the result of dividing a by b
         */
        public static BigDecimal Idiv(BigDecimal a, BigDecimal b)
        {
            // Throws if b is zero. Floor for non-negative and ceiling for negative results both
            // truncate toward zero: 7/2 gives 3 and -7/2 gives -3.
            var exactResult = a / b;
            if (exactResult.Sign >= 0)
            {
                return BigDecimal.Floor(exactResult);
            }

            return BigDecimal.Ceiling(exactResult);
        }

        /**
         * Round a BigDecimal to the specified number of decimal places
         *
         * @param a the BigDecimal to be rounded
         * @param scale the number of decimal places
         * @return the rounded value a, rounded to 'scale' decimal places with
         *         halves rounded towards positive infinity
         */

        public static BigDecimal Round(BigDecimal a, int scale)
        {
            BigDecimal result;
            // Zero is returned unchanged rather than being rounded.
            if (a.Sign == 0)
            {
                result = a;
            }
            else
            {
                result = BigDecimal.Round(a, scale, RoundingMode.MidpointToPositiveInfinity);
            }
            return result;
        }

        public static BigDecimal Round(BigDecimal a, int scale, Round.RoundingRule roundingRule)
        {

            switch (roundingRule)
            {
                case Saxon.Hej.functions.Round.RoundingRule.FLOOR:
                    return BigDecimal.Round(a, scale, RoundingMode.ToNegativeInfinity);
                case Saxon.Hej.functions.Round.RoundingRule.CEILING:
                    return BigDecimal.Round(a, scale, RoundingMode.ToPositiveInfinity);
                case Saxon.Hej.functions.Round.RoundingRule.TOWARD_ZERO:
                    return BigDecimal.Round(a, scale, RoundingMode.ToZero);
                case Saxon.Hej.functions.Round.RoundingRule.AWAY_FROM_ZERO:
                    return BigDecimal.Round(a, scale, RoundingMode.AwayFromZero);
                case Saxon.Hej.functions.Round.RoundingRule.HALF_TO_FLOOR:
                    return BigDecimal.Round(a, scale, RoundingMode.MidpointToNegativeInfinity);
                case Saxon.Hej.functions.Round.RoundingRule.HALF_TO_CEILING:
                    return BigDecimal.Round(a, scale, RoundingMode.MidpointToPositiveInfinity);
                case Saxon.Hej.functions.Round.RoundingRule.HALF_TOWARD_ZERO:
                    return BigDecimal.Round(a, scale, RoundingMode.MidpointToZero);
                case Saxon.Hej.functions.Round.RoundingRule.HALF_AWAY_FROM_ZERO:
                    return BigDecimal.Round(a, scale, RoundingMode.MidpointAwayFromZero);
                case Saxon.Hej.functions.Round.RoundingRule.HALF_TO_EVEN:
                    return BigDecimal.Round(a, scale, RoundingMode.MidpointToEven);
                default:
                    throw new System.Runtime.CompilerServices.SwitchExpressionException(roundingRule);
            }
        }


        public static int IntValueExact(BigDecimal value)
        {
            // Accepts only whole values in Int32 range; 3.0 passes, 3.5 throws.
            if ((value <= int.MaxValue && value >= int.MinValue) && (Remainder(value, BigDecimal.One).IsZero))
            {
                return (int)value;
            }

            throw new ArithmeticException("BigDecimal outwith range of Int32");


        }

        public static long LongValueExact(BigDecimal value)
        {
            if ((value <= long.MaxValue && value >= long.MinValue) && (Remainder(value, BigDecimal.One).IsZero))
            {
                return (long)value;
            }
            throw new ArithmeticException("BigDecimal outwith range of Int64");


        }

    }
}
