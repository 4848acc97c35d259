namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Compares typed values of simple types by XML Schema rules (fixed values, enumerations and
    /// range facets), item by item for lists. Values of different primitive types (xs:integer
    /// counting as xs:decimal) are never equal and have no order; NaN is identical to NaN but
    /// equal to nothing, and has no order; durations and date/time values are partially ordered, giving
    /// SequenceTool.INDETERMINATE_ORDERING where the order is not determined.
    /// </summary>
    public class SimpleTypeComparison : IEqualityComparer<AtomicSequence>
    {
        private static readonly SimpleTypeComparison instance = new SimpleTypeComparison();

        /// <summary>The dateTimes to which durations are added to order them (XML Schema, Part 2).</summary>
        private static readonly DateTimeValue[] durationReferences = {
            DateTimeValue.parseDateTime("1696-09-01T00:00:00Z"), DateTimeValue.parseDateTime("1697-02-01T00:00:00Z"),
            DateTimeValue.parseDateTime("1903-03-01T00:00:00Z"), DateTimeValue.parseDateTime("1903-07-01T00:00:00Z")
        };

        /// <summary>Timezones of -14:00 and +14:00, in minutes: the range of a value without a timezone.</summary>
        private const int MaxOffset = 14 * 60;

        public static SimpleTypeComparison getInstance()
        {
            return instance;
        }

        /// <summary>Equal by XML Schema equality, item by item: NaN equals nothing.</summary>
        public bool equal(AtomicSequence a, AtomicSequence b)
        {
            return allPairs(a, b, (x, y) => !x.isNaN() && equalItems(x, y));
        }

        bool IEqualityComparer<AtomicSequence>.Equals(AtomicSequence a, AtomicSequence b) => equal(a, b);

        int IEqualityComparer<AtomicSequence>.GetHashCode(AtomicSequence a) => hash(a);

        /// <summary>Equal or identical, item by item: as equal, except that NaN is identical to NaN.</summary>
        public bool equalOrIdentical(AtomicSequence a, AtomicSequence b)
        {
            return allPairs(a, b, equalItems);
        }

        /// <summary>A hash code that is the same for values that are equal or identical.</summary>
        public int hash(AtomicSequence a)
        {
            int h = 17;
            foreach (AtomicValue v in a)
            {
                h = h * 31 + v.GetHashCode();
            }
            return h;
        }

        /// <summary>Negative, zero or positive, or SequenceTool.INDETERMINATE_ORDERING where the values have no determined order.</summary>
        public int compareItems(AtomicValue a, AtomicValue b)
        {
            return compareAtomic(a, b);
        }

        /// <summary>As compareItems, item by item, then by length.</summary>
        public int compareSequences(AtomicSequence a, AtomicSequence b)
        {
            List<AtomicValue> x = new List<AtomicValue>(a), y = new List<AtomicValue>(b);
            for (int i = 0; i < x.Count && i < y.Count; i++)
            {
                int c = compareAtomic(x[i], y[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return x.Count.CompareTo(y.Count);
        }

        private static bool allPairs(AtomicSequence a, AtomicSequence b, global::System.Func<AtomicValue, AtomicValue, bool> test)
        {
            List<AtomicValue> x = new List<AtomicValue>(a), y = new List<AtomicValue>(b);
            if (x.Count != y.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Count; i++)
            {
                if (!test(x[i], y[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool equalItems(AtomicValue a, AtomicValue b)
        {
            return family(a) == family(b) && a.Equals(b);
        }

        private static int compareAtomic(AtomicValue a, AtomicValue b)
        {
            if (family(a) != family(b) || a.isNaN() || b.isNaN())
            {
                return SequenceTool.INDETERMINATE_ORDERING;
            }
            switch (a)
            {
                case NumericValue n:
                    return n.compareTo((NumericValue)b);
                case StringValue s:
                    return s.getUnicodeStringValue().compareTo(b.getUnicodeStringValue());
                case CalendarValue c:
                    return compareCalendar(c, (CalendarValue)b);
                case DurationValue d:
                    return compareDurations(d, (DurationValue)b);
                default:
                    return a.Equals(b) ? 0 : SequenceTool.INDETERMINATE_ORDERING;
            }
        }

        private static int compareCalendar(CalendarValue a, CalendarValue b)
        {
            if (a.GetType() != b.GetType())
            {
                return SequenceTool.INDETERMINATE_ORDERING;
            }
            if (a.hasTimezone() == b.hasTimezone())
            {
                return global::System.Math.Sign(a.compareTo(b, 0));
            }
            int low = global::System.Math.Sign(a.compareTo(b, -MaxOffset));
            int high = global::System.Math.Sign(a.compareTo(b, MaxOffset));
            return low == high ? low : SequenceTool.INDETERMINATE_ORDERING;
        }

        private static int compareDurations(DurationValue a, DurationValue b)
        {
            if (a is DayTimeDurationValue && b is DayTimeDurationValue || a is YearMonthDurationValue && b is YearMonthDurationValue)
            {
                return global::System.Math.Sign(a.compareTo(b));
            }
            int? result = null;
            foreach (DateTimeValue start in durationReferences)
            {
                int c = global::System.Math.Sign(start.add(a).compareTo(start.add(b), 0));
                if (result != null && result != c)
                {
                    return SequenceTool.INDETERMINATE_ORDERING;
                }
                result = c;
            }
            return result.Value;
        }

        /// <summary>The primitive type, xs:integer counting as xs:decimal.</summary>
        private static BuiltInAtomicType family(AtomicValue v)
        {
            return v is DecimalValue ? BuiltInAtomicType.DECIMAL : v.getPrimitiveType();
        }
    }
}
