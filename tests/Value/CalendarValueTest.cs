using System;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Value
{
    public class CalendarValueTest
    {
        /// <summary>
        /// Returns only the local part of the error code. ThrowsAny also accepts subclasses of
        /// XPathException.
        /// </summary>
        private static string Code(Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();
        private static DateTimeValue DT(string s) => DateTimeValue.parseDateTime(s);
        private static DayTimeDurationValue DTD(string s) => DayTimeDurationValue.parseDayTimeDuration(s);

        [Fact]
        public void ParsesLexicalFormsToCanonicalForms()
        {
            // Surrounding whitespace is trimmed. 24:00:00 on the leap day 2024-02-29 rolls over to
            // 2024-03-01.
            Assert.Equal("2024-03-01T00:00:00Z", DT(" 2024-02-29T24:00:00Z ").getStringValue());
            // A negative year keeps four digits, and trailing fractional zeros are dropped (.500
            // becomes .5). +14:00 is the largest offset allowed.
            Assert.Equal("-0044-03-15T12:00:00.5+14:00", DT("-0044-03-15T12:00:00.500+14:00").getStringValue());
            // Years over four digits are accepted, but not with a leading zero; the second
            // rejection below checks that.
            Assert.Equal("12345-01-01T00:00:00", DT("12345-01-01T00:00:00").getStringValue());
            // Year 0000 is accepted and treated as a leap year.
            Assert.Equal("0000-02-29", DateValue.parseDate("0000-02-29").getStringValue());
            Assert.Equal("00:00:00", TimeValue.parseTime("24:00:00").getStringValue());
            // -00:00 is written as Z, and .1230 becomes .123.
            Assert.Equal("13:20:00.123Z", TimeValue.parseTime("13:20:00.1230-00:00").getStringValue());
            Assert.Equal("2020+01:00", GYearValue.parseGYear("2020+01:00").getStringValue());
            Assert.Equal("-2020-12", GYearMonthValue.parseGYearMonth("-2020-12").getStringValue());
            Assert.Equal("--02", GMonthValue.parseGMonth("--02").getStringValue());
            Assert.Equal("--02-29", GMonthDayValue.parseGMonthDay("--02-29").getStringValue());
            Assert.Equal("---31-05:00", GDayValue.parseGDay("---31-05:00").getStringValue());
        }

        [Fact]
        public void RejectsBadLexicalFormsWithTheirErrorCodes()
        {
            // 2023 is not a leap year. 24:00 is allowed only with zero minutes and seconds.
            // Offsets stop at 14:00, and seconds are required.
            Assert.Equal("FORG0001", Code(() => DT("2023-02-29T00:00:00")));
            Assert.Equal("FORG0001", Code(() => DT("012345-01-01T00:00:00")));
            Assert.Equal("FORG0001", Code(() => DT("2020-01-01T24:00:01")));
            Assert.Equal("FORG0001", Code(() => DT("2020-01-01T10:00:00+14:30")));
            Assert.Equal("FORG0001", Code(() => DT("2020-01-01T10:00")));
            // 1900 is a century not divisible by 400, so it has no 29 February.
            Assert.Equal("FORG0001", Code(() => DateValue.parseDate("1900-02-29")));
            Assert.Equal("FORG0001", Code(() => DateValue.parseDate("2000-01-01T")));
            Assert.Equal("FORG0001", Code(() => GMonthDayValue.parseGMonthDay("--04-31")));
            Assert.Equal("FORG0001", Code(() => GYearMonthValue.parseGYearMonth("2020-13")));
            // A year too large to hold gives FODT0001, not FORG0001.
            Assert.Equal("FODT0001", Code(() => DT("99999999999-01-01T00:00:00")));
        }

        [Fact]
        public void ComparesAsInstantsUsingTheImplicitTimezone()
        {
            // 12:00-01:00 and 17:00+04:00 are both 13:00Z.
            Assert.Equal(0, DT("2002-04-02T12:00:00-01:00").compareTo(DT("2002-04-02T17:00:00+04:00"), 0));
            Assert.True(DT("2002-04-02T12:00:00-01:00").Equals(DT("2002-04-02T17:00:00+04:00")));
            // Equals does not treat a value without a timezone as UTC.
            Assert.False(DT("2002-04-02T13:00:00Z").Equals(DT("2002-04-02T13:00:00")));
            // The implicit timezone is given in minutes: -300 is -05:00. So 12:00 local is 17:00Z,
            // which equals 23:00+06:00.
            Assert.Equal(0, DT("2002-04-02T12:00:00").compareTo(DT("2002-04-02T23:00:00+06:00"), -300));
            // 08:00+09:00 is 23:00Z on the previous day, which is earlier than 17:00-06:00, or
            // 23:00Z on the same day.
            Assert.Equal(-1, TimeValue.parseTime("08:00:00+09:00").compareTo(TimeValue.parseTime("17:00:00-06:00"), 0));
            // ---12-05:00 starts at 05:00Z on the 12th, which is after ---12Z.
            Assert.Equal(1, GDayValue.parseGDay("---12-05:00").compareTo(GDayValue.parseGDay("---12Z"), 0));
            // MISSING_TIMEZONE means no implicit timezone is known, so mixing a value with a
            // timezone and one without cannot be decided.
            Assert.Throws<NoDynamicContextException>(() => DT("2002-04-02T12:00:00").compareTo(DT("2002-04-02T17:00:00Z"), CalendarValue.MISSING_TIMEZONE));
            Assert.Equal("XPTY0004", Code(() => DT("2002-04-02T12:00:00Z").compareTo(DateValue.parseDate("2002-04-02Z"), 0)));
        }

        [Fact]
        public void AddsDurationsClampingToTheMonthEnd()
        {
            // Adding months clamps to the month end: 31 January plus one month gives 28 February
            // in 2001.
            Assert.Equal("2001-02-28", DateValue.parseDate("2001-01-31").add(YearMonthDurationValue.parseYearMonthDuration("P1M")).getStringValue());
            Assert.Equal("2001-02-28Z", DateValue.parseDate("2000-02-29Z").add(DurationValue.parseDuration("P1Y")).getStringValue());
            Assert.Equal("2001-12-30T11:12:00", DT("2000-10-30T11:12:00").add(DurationValue.parseDuration("P1Y2M")).getStringValue());
            Assert.Equal("2000-11-02T12:27:00", DT("2000-10-30T11:12:00").add(DTD("P3DT1H15M")).getStringValue());
            // The date is taken as midnight. Half a second earlier falls on 29 October, and the
            // time part is then dropped.
            Assert.Equal("2004-10-29Z", DateValue.parseDate("2004-10-30Z").add(DTD("-PT0.5S")).getStringValue());
            // 23:12 minus 3h15m is 19:57. The day part of the duration has no effect on a time.
            Assert.Equal("19:57:00+03:00", TimeValue.parseTime("23:12:00+03:00").add(DTD("-P1DT3H15M")).getStringValue());
            Assert.Equal("1969-12-31T23:59:59.999Z", DateTimeValue.EPOCH.add(DayTimeDurationValue.fromMilliseconds(-1)).getStringValue());
            // gYear does not support duration arithmetic.
            Assert.Equal("XPTY0004", Code(() => GYearValue.parseGYear("2000").add(DTD("P1D"))));
        }

        [Fact]
        public void SubtractsAndAdjustsTimezones()
        {
            // 2000-10-30+05:00 is 2000-10-29T19:00Z. From 1999-11-28Z that is 336 days (2000 is a
            // leap year) and 19 hours.
            Assert.Equal("P336DT19H", DateValue.parseDate("2000-10-30+05:00").subtract(DateValue.parseDate("1999-11-28Z"), 0).getStringValue());
            // With the implicit -05:00, 06:12 is 11:12Z. 11:12Z minus 09:00Z, 337 days earlier,
            // leaves P337DT2H12M.
            Assert.Equal("P337DT2H12M", DT("2000-10-30T06:12:00").subtract(DT("1999-11-28T09:00:00Z"), -300).getStringValue());
            // 11:00-05:00 and 21:30+05:30 are both 16:00Z.
            Assert.Equal("PT0S", TimeValue.parseTime("11:00:00-05:00").subtract(TimeValue.parseTime("21:30:00+05:30"), 0).getStringValue());
            // A value with a timezone is shifted: 15:00Z is 05:00 at -10:00. A value without one
            // gets the timezone attached with no shift. NO_TIMEZONE removes the timezone and keeps
            // the local time.
            Assert.Equal("2002-03-07T05:00:00-10:00", DT("2002-03-07T10:00:00-05:00").adjustTimezone(-600).getStringValue());
            Assert.Equal("2002-03-07T10:00:00-10:00", DT("2002-03-07T10:00:00").adjustTimezone(-600).getStringValue());
            Assert.Equal("2002-03-07T10:00:00", DT("2002-03-07T10:00:00-07:00").adjustTimezone(CalendarValue.NO_TIMEZONE).getStringValue());
            // Midnight at -07:00 is 07:00Z, which is 21:00 on the 6th at -10:00.
            Assert.Equal("2002-03-06-10:00", DateValue.parseDate("2002-03-07-07:00").adjustTimezone(-600).getStringValue());
            Assert.Equal("03:00:00+10:00", TimeValue.parseTime("10:00:00-07:00").adjustTimezone(600).getStringValue());
            // 15 * 60 minutes is 15 hours, beyond the 14-hour limit.
            Assert.Equal("FODT0003", Code(() => DateTimeValue.EPOCH.adjustTimezone(15 * 60)));
            // Half a second before the epoch gives -0.5.
            Assert.Equal("-0.5", DT("1969-12-31T23:59:59.5Z").secondsSinceEpoch().ToString());
        }

        [Fact]
        public void CastsFromStringsThroughTheConverters()
        {
            ConversionRules rules = ConversionRules.DEFAULT;
            // dateTimeStamp requires a timezone. Values without one fail with FORG0001.
            AtomicValue stamp = Converter.convert(new StringValue("2020-01-01T00:00:00Z"), BuiltInAtomicType.DATE_TIME_STAMP, rules);
            Assert.IsType<DateTimeValue>(stamp);
            Assert.Same(BuiltInAtomicType.DATE_TIME_STAMP, stamp.getItemType());
            Assert.Equal("FORG0001", Code(() => Converter.convert(new StringValue("2020-01-01T00:00:00"), BuiltInAtomicType.DATE_TIME_STAMP, rules)));
            Assert.IsType<DayTimeDurationValue>(Converter.convert(new StringValue("P1D"), BuiltInAtomicType.DAY_TIME_DURATION, rules));
            Assert.Equal("FORG0001", Code(() => Converter.convert(new StringValue("P1Y"), BuiltInAtomicType.DAY_TIME_DURATION, rules)));
            // The string converter returns a ValidationFailure instead of throwing. It keeps the
            // overflow code FODT0001.
            ValidationFailure f = (ValidationFailure)BuiltInAtomicType.G_YEAR.getStringConverter(rules).convertString(StringView.of("99999999999"));
            Assert.Equal("FODT0001", f.getErrorCode());
            Assert.IsType<ValidationFailure>(BuiltInAtomicType.G_DAY.getStringConverter(rules).convertString(StringView.of("---32")));
            Assert.Same(BuiltInAtomicType.G_MONTH_DAY, ((AtomicValue)BuiltInAtomicType.G_MONTH_DAY.getStringConverter(rules).convertString(StringView.of("--12-25"))).getItemType());
            // Casting dateTime to gMonthDay keeps the timezone. Casting date to dateTime adds
            // midnight and also keeps the timezone.
            Assert.Equal("--02-29-05:00", Converter.convert(DT("2000-02-29T23:00:00-05:00"), BuiltInAtomicType.G_MONTH_DAY, rules).getStringValue());
            Assert.Equal("2000-02-29T00:00:00Z", Converter.convert(DateValue.parseDate("2000-02-29Z"), BuiltInAtomicType.DATE_TIME, rules).getStringValue());
            // Time cannot be cast to date at all, so the error is a type error.
            Assert.Equal("XPTY0004", Code(() => Converter.convert(TimeValue.parseTime("10:00:00"), BuiltInAtomicType.DATE, rules)));
            // Casting to dayTimeDuration drops the year and month part and keeps the sign. The
            // reverse cast drops the days, leaving P0M.
            Assert.Equal("-P1DT2H", Converter.convert(DurationValue.parseDuration("-P1Y1DT2H"), BuiltInAtomicType.DAY_TIME_DURATION, rules).getStringValue());
            Assert.Equal("P0M", Converter.convert(DTD("P5D"), BuiltInAtomicType.YEAR_MONTH_DURATION, rules).getStringValue());
        }
    }
}
