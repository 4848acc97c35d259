using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:gYearMonth value.</summary>
    public class GYearMonthValue : GDateValue
    {
        /// <summary>
        /// The day is always 1, so values differ only in year, month and timezone.
        /// </summary>
        public GYearMonthValue(int year, int month, int tz) : base(year, month, 1, tz)
        {
            typeLabel = BuiltInAtomicType.G_YEAR_MONTH;
        }

        /// <summary>Parses the lexical form of an xs:gYearMonth.</summary>
        public static GYearMonthValue parseGYearMonth(string s)
        {
            Lexer lex = new Lexer(s, "xs:gYearMonth");
            // The year comes first, with no leading "--" as the month-only types have.
            int y = lex.year();
            lex.expect('-');
            int m = lex.range(2, 1, 12, "month");
            return new GYearMonthValue(y, m, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.G_YEAR_MONTH;

        protected override GDateValue make(int year, int month, int day, int tz)
        {
            // The day argument is dropped, and the day stays 1.
            return new GYearMonthValue(year, month, tz);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            // The year is followed by "-" and the two-digit month, for example "-03" for March.
            appendYear(sb, year);
            sb.Append('-');
            append2(sb, month);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
