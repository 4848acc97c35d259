using System.Globalization;
using Saxon.Ejava.lang;

namespace Saxon.Impl.Helpers;

/// <summary>Small conversions in the manner of the Java runtime.</summary>
public static class Utils
{
    /// <summary>A decimal int with an optional sign, as Integer.parseInt reads it; NumberFormatException otherwise.</summary>
    public static int ParseInt(string s)
    {
        if (s == null || !int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int value))
        {
            throw new NumberFormatException("For input string: \"" + s + "\"");
        }
        return value;
    }
}
