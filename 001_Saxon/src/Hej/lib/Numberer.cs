namespace Saxon.Hej.lib
{
    using System.Globalization;
    using Saxon.Hej.str;

    /// <summary>
    /// Formats integers (as xsl:number and format-integer do) and supplies the words and names a
    /// language uses for numbers, months and days.
    /// </summary>
    public interface Numberer
    {
        /// <summary>
        /// Formats a number using the format token in picture; groupSize and groupSeparator give
        /// regular grouping of digits, letterValue is "alphabetic" or "traditional", and a non-empty
        /// ordinal asks for ordinal numbering.
        /// </summary>
        string format(long number, UnicodeString picture, int groupSize, string groupSeparator, string letterValue, string ordinal);

        /// <summary>The name of a month (1 to 12), abbreviated if longer than maxWidth, padded to minWidth.</summary>
        string monthName(int month, int minWidth, int maxWidth);

        /// <summary>The name of a day of the week (1 is Monday, 7 is Sunday), abbreviated if longer than maxWidth, padded to minWidth.</summary>
        string dayName(int day, int minWidth, int maxWidth);

        /// <summary>The locale actually used when the requested language was not available, otherwise null.</summary>
        CultureInfo defaultedLocale();
    }
}
