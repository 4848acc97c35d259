using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:gDay value.</summary>
    public class GDayValue : GDateValue
    {
        /// <summary>
        /// December 1972 has 31 days, so every day from 1 to 31 is a valid date in the base.
        /// </summary>
        public GDayValue(int day, int tz) : base(1972, 12, day, tz)
        {
            typeLabel = BuiltInAtomicType.G_DAY;
        }

        /// <summary>Parses the lexical form of an xs:gDay.</summary>
        public static GDayValue parseGDay(string s)
        {
            Lexer lex = new Lexer(s, "xs:gDay");
            // The lexical form begins with three hyphens, as in ---15.
            lex.expect('-');
            lex.expect('-');
            lex.expect('-');
            int d = lex.range(2, 1, 31, "day");
            return new GDayValue(d, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.G_DAY;

        protected override GDateValue make(int year, int month, int day, int tz)
        {
            // The year and month are ignored; the value always rebuilds on December 1972.
            return new GDayValue(day, tz);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            sb.Append("---");
            append2(sb, day);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
