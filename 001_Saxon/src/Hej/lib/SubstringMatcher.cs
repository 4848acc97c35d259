namespace Saxon.Hej.lib
{
    using Saxon.Hej.str;

    /// <summary>A collation that can also find one string within another (fn:contains, fn:starts-with, fn:substring-before, ...).</summary>
    public interface SubstringMatcher : StringCollator
    {
        bool contains(UnicodeString s1, UnicodeString s2);

        bool startsWith(UnicodeString s1, UnicodeString s2);

        bool endsWith(UnicodeString s1, UnicodeString s2);

        UnicodeString substringBefore(UnicodeString s1, UnicodeString s2);

        UnicodeString substringAfter(UnicodeString s1, UnicodeString s2);
    }
}
