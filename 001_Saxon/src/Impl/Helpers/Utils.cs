using System.Globalization;
using NumberFormatException = Saxon.Ejava.lang.NumberFormatException;

namespace Saxon.Impl.Helpers
{
    /// <summary>Small conversions with Java semantics.</summary>
    public static class Utils
    {
        /// <summary>Reads a decimal int with an optional leading sign and nothing else; NumberFormatException otherwise.</summary>
        public static int ParseInt(string s)
        {
            if (s == null || !int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int value))
            {
                throw new NumberFormatException("For input string: \"" + s + "\"");
            }
            return value;
        }
    }
}
