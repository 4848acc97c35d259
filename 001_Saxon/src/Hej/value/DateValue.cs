using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:date value.</summary>
    public class DateValue : GDateValue
    {
        public DateValue(int year, int month, int day, int tz) : base(year, month, day, tz)
        {
            // The base constructor leaves a general label, so each subtype sets its own.
            typeLabel = BuiltInAtomicType.DATE;
        }

        /// <summary>Parses the lexical form of an xs:date.</summary>
        public static DateValue parseDate(string s)
        {
            Lexer lex = new Lexer(s, "xs:date");
            int y = lex.year();
            lex.expect('-');
            int m = lex.range(2, 1, 12, "month");
            lex.expect('-');
            // The year and month are passed so that the day can be checked against that month's
            // length.
            int d = lex.day(y, m);
            return new DateValue(y, m, d, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DATE;

        protected override GDateValue make(int year, int month, int day, int tz)
        {
            return new DateValue(year, month, day, tz);
        }

        /// <summary>Adds the duration to the start of the day and keeps the date part.</summary>
        public override DateValue add(DurationValue duration)
        {
            // The duration is added to midnight of this date and the time of day is then dropped,
            // so P1DT25H moves 2020-01-01 on by two days. The original timezone is kept.
            DateTimeValue r = toDateTime().add(duration);
            return new DateValue(r.getYear(), r.getMonth(), r.getDay(), tzMinutes);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            appendYear(sb, year);
            sb.Append('-');
            append2(sb, month);
            sb.Append('-');
            append2(sb, day);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
