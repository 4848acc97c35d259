namespace Saxon.Hej.lib
{
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.str;

    /// <summary>A collation: compares strings, tests them for equality and gives keys that are equal exactly when the strings compare equal.</summary>
    public interface StringCollator
    {
        string getCollationURI();

        int compareStrings(UnicodeString o1, UnicodeString o2);

        bool comparesEqual(UnicodeString s1, UnicodeString s2);

        AtomicMatchKey getCollationKey(UnicodeString s);
    }
}
