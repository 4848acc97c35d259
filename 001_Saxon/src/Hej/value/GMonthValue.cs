using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:gMonth value.</summary>
    public class GMonthValue : GDateValue
    {
        /// <summary>
        /// Stored as the first day of the month in 1972, so values differ only in their month and
        /// timezone.
        /// </summary>
        public GMonthValue(int month, int tz) : base(1972, month, 1, tz)
        {
            typeLabel = BuiltInAtomicType.G_MONTH;
        }

        /// <summary>Parses the lexical form of an xs:gMonth.</summary>
        public static GMonthValue parseGMonth(string s)
        {
            Lexer lex = new Lexer(s, "xs:gMonth");
            lex.expect('-');
            lex.expect('-');
            int m = lex.range(2, 1, 12, "month");
            return new GMonthValue(m, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.G_MONTH;

        protected override GDateValue make(int year, int month, int day, int tz)
        {
            // The year and day arguments are dropped.
            return new GMonthValue(month, tz);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            // For example, month 5 gives "--05", followed by any timezone.
            sb.Append("--");
            append2(sb, month);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
