using Saxon.Hej.expr.sort;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class AtomicMatchKeyTest
    {
        private static readonly DecimalValue Tenth = (DecimalValue)BigDecimalValue.makeDecimalValue("0.1", true);

        /// <summary>
        /// The second argument is the implicit timezone in minutes. The third is the language
        /// version, which defaults to 31.
        /// </summary>
        private static AtomicMatchKey K(AtomicValue v, int version = 31) => v.getXPathMatchKey(null, 0, version);

        private static void Same(object a, object b) => Assert.True(a.Equals(b) && a.GetHashCode() == b.GetHashCode());

        private static void Differ(object a, object b) => Assert.False(a.Equals(b));

        [Fact]
        public void NumericKeysFollowEqualityOfTheLanguageVersion()
        {
            Same(K(Int64Value.makeIntegerValue(1)), K(new DoubleValue(1.0)));
            // Under 3.1 decimal 0.1 and double 0.1 give equal keys. Under 4.0 they differ, because
            // the double is not exactly one tenth.
            Same(K(Tenth), K(new DoubleValue(0.1)));
            Differ(K(Tenth, 40), K(new DoubleValue(0.1), 40));
            Same(K(Int64Value.makeIntegerValue(2), 40), K(new FloatValue(2f), 40));
            // NaN keys never match, yet as map keys NaN equals NaN, even across double and float.
            Differ(K(DoubleValue.NaN), K(DoubleValue.NaN));
            Same(DoubleValue.NaN.asMapKey(40), new FloatValue(float.NaN).asMapKey(40));
        }

        [Fact]
        public void StringAndCalendarKeys()
        {
            Same(K(new UntypedAtomicValue(StringView.tidy("a"))), K(new StringValue("a")));
            var noTz = DateTimeValue.parseDateTime("2024-01-01T12:00:00");
            // 12:00 with an implicit +120 minutes is 10:00Z, so the keys match.
            Same(noTz.getXPathMatchKey(null, 120), DateTimeValue.parseDateTime("2024-01-01T10:00:00Z").getXPathMatchKey(null, 0));
            Assert.Throws<NoDynamicContextException>(() => noTz.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE));
            // Map keys ignore the implicit timezone, so a value without a timezone differs from
            // one with a timezone.
            Differ(noTz.asMapKey(31), DateTimeValue.parseDateTime("2024-01-01T12:00:00Z").asMapKey(31));
        }
    }
}
