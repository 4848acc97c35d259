using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:gYear value.</summary>
    public class GYearValue : GDateValue
    {
        /// <summary>
        /// Month and day are always 1, so only the year and timezone matter.
        /// </summary>
        public GYearValue(int year, int tz) : base(year, 1, 1, tz)
        {
            typeLabel = BuiltInAtomicType.G_YEAR;
        }

        /// <summary>Parses the lexical form of an xs:gYear.</summary>
        public static GYearValue parseGYear(string s)
        {
            Lexer lex = new Lexer(s, "xs:gYear");
            int y = lex.year();
            return new GYearValue(y, lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.G_YEAR;

        protected override GDateValue make(int year, int month, int day, int tz)
        {
            // The month and day arguments are dropped.
            return new GYearValue(year, tz);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(16);
            // The lexical form has no month or day part.
            appendYear(sb, year);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
