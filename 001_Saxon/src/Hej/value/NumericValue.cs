namespace Saxon.Hej.value
{
    using System.Numerics;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Singulink.Numerics;

    /// <summary>
    /// The base of the numeric values (xs:double, xs:float, xs:decimal, xs:integer and their subtypes).
    /// Values of different numeric types compare and hash by their numeric value, so 1 eq 1.0e0.
    /// </summary>
    public abstract class NumericValue : AtomicValue
    {
        public abstract double getDoubleValue();

        public virtual float getFloatValue() => (float)getDoubleValue();

        /// <summary>The value as a decimal; throws XPathException (FOCA0002) for NaN and infinities.</summary>
        public abstract BigDecimal getDecimalValue();

        /// <summary>The value truncated to a long.</summary>
        public abstract long longValue();

        public abstract int signum();

        public abstract bool isWholeNumber();

        public abstract NumericValue negate();

        public abstract NumericValue abs();

        public abstract NumericValue floor();

        public abstract NumericValue ceiling();

        /// <summary>The value as a 1-based position: the integer if it is whole and between 1 and int.MaxValue, else -1.</summary>
        public int asSubscript()
        {
            if (!isWholeNumber() || isNaN() || compareTo(1L) < 0 || compareTo((long)int.MaxValue) > 0)
            {
                return -1;
            }
            return (int)longValue();
        }

        /// <summary>Round to the given number of decimal places, halves rounded towards positive infinity (fn:round).</summary>
        public abstract NumericValue round(int scale);

        public override bool effectiveBooleanValue() => signum() != 0 && !isNaN();

        /// <summary>Compare numerically: as doubles if either is a double, as floats if either is a float, else exactly.</summary>
        public virtual int compareTo(NumericValue other)
        {
            if (this is DoubleValue || other is DoubleValue)
            {
                return getDoubleValue().CompareTo(other.getDoubleValue());
            }
            if (this is FloatValue || other is FloatValue)
            {
                return getFloatValue().CompareTo(other.getFloatValue());
            }
            if (this is IntegerValue a && other is IntegerValue b)
            {
                return a.asBigInteger().CompareTo(b.asBigInteger());
            }
            return getDecimalValue().CompareTo(other.getDecimalValue());
        }

        public int compareTo(long other) => compareTo(Int64Value.makeIntegerValue(other));

        /// <summary>
        /// Read a number: an integer, a decimal or a double, by the form of the string (whitespace
        /// ignored); NaN if it is none of these.
        /// </summary>
        public static NumericValue parseNumber(string s)
        {
            UnicodeString us = StringView.tidy(s);
            if (IntegerValue.stringToInteger(us) is IntegerValue i)
            {
                return i;
            }
            if (BigDecimalValue.makeDecimalValue(us, true) is DecimalValue d)
            {
                return d;
            }
            return StringToDouble.getInstance().convertString(us) is DoubleValue dv ? dv : DoubleValue.NaN;
        }

        /// <summary>
        /// NaN gets a key equal to no other; from version 40 on, a finite double or float gets the key
        /// of its exact decimal value, since numbers of different types are then compared exactly.
        /// </summary>
        public override Saxon.Hej.expr.sort.AtomicMatchKey getXPathMatchKey(Saxon.Hej.lib.StringCollator collator, int implicitTimezone, int languageVersion)
        {
            return isNaN() ? new NaNKey() : asMapKey(languageVersion);
        }

        /// <summary>NaN is the same key as NaN; otherwise as for getXPathMatchKey.</summary>
        public override Saxon.Hej.expr.sort.AtomicMatchKey asMapKey(int specVersion)
        {
            if (specVersion >= 40 && (this is DoubleValue || this is FloatValue) && !isNaN() && !double.IsInfinity(getDoubleValue()))
            {
                return new BigDecimalValue(BigDecimal.FromDouble(getDoubleValue(), FloatConversion.Exact));
            }
            return this;
        }

        private sealed class NaNKey : Saxon.Hej.expr.sort.AtomicMatchKey
        {
            public AtomicValue asAtomic() => DoubleValue.NaN;
        }

        public override bool Equals(object other)
        {
            if (!(other is NumericValue n))
            {
                return false;
            }
            if (isNaN() || n.isNaN())
            {
                return isNaN() && n.isNaN();
            }
            return compareTo(n) == 0;
        }

        public override int GetHashCode()
        {
            if (isNaN())
            {
                return double.NaN.GetHashCode();
            }
            double d = getDoubleValue();
            if (isWholeNumber() && d > long.MinValue && d < long.MaxValue)
            {
                return longValue().GetHashCode();
            }
            float f = getFloatValue();
            return f == (long)f ? ((long)f).GetHashCode() : f.GetHashCode();
        }
    }
}
