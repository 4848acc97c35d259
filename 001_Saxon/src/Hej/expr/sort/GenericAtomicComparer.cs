namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Singulink.Numerics;

    /// <summary>
    /// Compares atomic values by the rules of XPath value comparisons: strings (and untypedAtomic
    /// and anyURI values, taken as strings) under a collation, numbers by value, date/time values
    /// as instants with the implicit timezone, durations, booleans and binary values; other pairs
    /// are not comparable (XPTY0004). For ordering, NaN is less than every other number and equal
    /// to itself; for equality, NaN equals nothing.
    /// </summary>
    public class GenericAtomicComparer : AtomicComparer
    {
        private readonly StringCollator collator;
        private readonly int languageVersion;
        private readonly int implicitTimezone;

        /// <param name="collator">the collation for strings; null for the codepoint collation</param>
        /// <param name="languageVersion">the language version (31, 40...); from 40 on, numbers of different types are compared exactly, not as doubles</param>
        /// <param name="context">supplies the implicit timezone; null when there is no dynamic context</param>
        public GenericAtomicComparer(StringCollator collator, int languageVersion, XPathContext context)
            : this(collator, languageVersion, context == null ? CalendarValue.MISSING_TIMEZONE : context.getImplicitTimezone())
        {
        }

        /// <param name="implicitTimezone">in minutes, or CalendarValue.MISSING_TIMEZONE when not known</param>
        internal GenericAtomicComparer(StringCollator collator, int languageVersion, int implicitTimezone)
        {
            this.collator = collator ?? CodepointCollator.getInstance();
            this.languageVersion = languageVersion;
            this.implicitTimezone = implicitTimezone;
        }

        public StringCollator getCollator()
        {
            return collator;
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            if (a is StringValue sa && b is StringValue sb)
            {
                return collator.compareStrings(sa.getUnicodeStringValue(), sb.getUnicodeStringValue());
            }
            if (a is NumericValue na && b is NumericValue nb)
            {
                if (na.isNaN() || nb.isNaN())
                {
                    return na.isNaN() ? (nb.isNaN() ? 0 : -1) : 1;
                }
                return compareNumbers(na, nb);
            }
            if (a is CalendarValue ca && b is CalendarValue cb)
            {
                return ca.compareTo(cb, implicitTimezone);
            }
            if (a is DurationValue da && b is DurationValue db)
            {
                return da.compareTo(db);
            }
            if (a is BooleanValue ba && b is BooleanValue bb)
            {
                return ba.getBooleanValue().CompareTo(bb.getBooleanValue());
            }
            if (a is BinaryValue xa && b is BinaryValue xb && a.GetType() == b.GetType())
            {
                return global::System.MemoryExtensions.SequenceCompareTo<byte>(xa.getBinaryValue(), xb.getBinaryValue());
            }
            throw incomparable(a, b);
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            if (a is StringValue sa && b is StringValue sb)
            {
                return collator.comparesEqual(sa.getUnicodeStringValue(), sb.getUnicodeStringValue());
            }
            if (a is NumericValue na && b is NumericValue nb)
            {
                return !na.isNaN() && !nb.isNaN() && compareNumbers(na, nb) == 0;
            }
            if (a is CalendarValue ca && b is CalendarValue cb)
            {
                return ca.compareTo(cb, implicitTimezone) == 0;
            }
            if (a is DurationValue || a is BooleanValue || a is BinaryValue || a is QualifiedNameValue)
            {
                if (a.getPrimitiveType() == b.getPrimitiveType() || a is DurationValue && b is DurationValue)
                {
                    return a.Equals(b);
                }
            }
            throw incomparable(a, b);
        }

        public string save()
        {
            return "GAC|" + collator.getCollationURI();
        }

        public AtomicComparer provideContext(XPathContext context)
        {
            return new GenericAtomicComparer(collator, languageVersion, context);
        }

        private int compareNumbers(NumericValue a, NumericValue b)
        {
            if (languageVersion < 40 || !(isFloating(a) || isFloating(b)))
            {
                return a.compareTo(b);
            }
            int ia = infinity(a), ib = infinity(b);
            return ia != 0 || ib != 0 ? ia.CompareTo(ib) : exact(a).CompareTo(exact(b));
        }

        private static bool isFloating(NumericValue n) => n is DoubleValue || n is FloatValue;

        private static int infinity(NumericValue n) =>
            isFloating(n) && double.IsInfinity(n.getDoubleValue()) ? global::System.Math.Sign(n.getDoubleValue()) : 0;

        private static BigDecimal exact(NumericValue n)
        {
            return isFloating(n)
                ? BigDecimal.FromDouble(n.getDoubleValue(), FloatConversion.Exact)
                : n.getDecimalValue();
        }

        private static XPathException incomparable(AtomicValue a, AtomicValue b)
        {
            return new XPathException("Cannot compare " + a.getPrimitiveType() + " with " + b.getPrimitiveType(), "XPTY0004");
        }
    }
}
