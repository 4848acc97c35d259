using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:gMonthDay value.</summary>
    public class GMonthDayValue : GDateValue
    {
        /// <summary>
        /// The fixed year 1972 is a leap year, so a gMonthDay of --02-29 can be represented.
        /// </summary>
        public GMonthDayValue(int month, int day, int tz) : base(1972, month, day, tz)
        {
            typeLabel = BuiltInAtomicType.G_MONTH_DAY;
        }

        /// <summary>Parses the lexical form of an xs:gMonthDay.</summary>
        public static GMonthDayValue parseGMonthDay(string s)
        {
            Lexer lex = new Lexer(s, "xs:gMonthDay");
            lex.expect('-');
            lex.expect('-');
            int m = lex.range(2, 1, 12, "month");
            lex.expect('-');
            // The day is read against month m in 1972, so 29 February is a possible day.
            int d = lex.day(1972, m);
            return new GMonthDayValue(m, d, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.G_MONTH_DAY;

        /// <summary>
        /// The year argument is dropped, so every value keeps the year 1972 that the constructor
        /// sets.
        /// </summary>
        protected override GDateValue make(int year, int month, int day, int tz)
        {
            return new GMonthDayValue(month, day, tz);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            // For example, month 2 and day 29 give "--02-29", followed by any timezone.
            sb.Append("--");
            append2(sb, month);
            sb.Append('-');
            append2(sb, day);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
