namespace Saxon.Hej.expr.sort
{
    using System.Linq;
    using Saxon.Hej.lib;
    using Saxon.Hej.str;

    /// <summary>The HTML ASCII case-insensitive collation of F&amp;O 3.1: the codepoint collation, with the letters A-Z taken as a-z.</summary>
    public class HtmlAsciiCaseInsensitiveCollator : SubstringMatcher
    {
        public const string URI = NamespaceConstant.FN + "/collation/html-ascii-case-insensitive";

        /// <summary>
        /// Every operation delegates to the codepoint collation on folded strings; only A-Z are
        /// folded.
        /// </summary>
        private static readonly CodepointCollator codepoint = CodepointCollator.getInstance();

        /// <summary>The string with A-Z made lower case; it has the same length.</summary>
        private static UnicodeString fold(UnicodeString s) =>
            StringView.tidy(new string(s.ToString().Select(c => c >= 'A' && c <= 'Z' ? (char)(c + 32) : c).ToArray()));

        public string getCollationURI() => URI;

        public int compareStrings(UnicodeString o1, UnicodeString o2) => codepoint.compareStrings(fold(o1), fold(o2));

        public bool comparesEqual(UnicodeString s1, UnicodeString s2) => codepoint.comparesEqual(fold(s1), fold(s2));

        /// <summary>
        /// Folding first gives "ABC" and "abc" equal keys.
        /// </summary>
        public AtomicMatchKey getCollationKey(UnicodeString s) => codepoint.getCollationKey(fold(s));

        public bool contains(UnicodeString s1, UnicodeString s2) => codepoint.contains(fold(s1), fold(s2));

        public bool startsWith(UnicodeString s1, UnicodeString s2) => codepoint.startsWith(fold(s1), fold(s2));

        public bool endsWith(UnicodeString s1, UnicodeString s2) => codepoint.endsWith(fold(s1), fold(s2));

        /// <summary>
        /// Folding keeps the length, so the folded result's length is the cut point in s1 and the
        /// original case survives. For "AbXcd" with "x", the folded result "ab" has length 2,
        /// giving "Ab".
        /// </summary>
        public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2) =>
            s1.substring(0, codepoint.substringBefore(fold(s1), fold(s2)).length());

        /// <summary>
        /// The suffix has the same length as the folded result: "AbXcd" with "x" gives "cd".
        /// </summary>
        public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2) =>
            s1.substring(s1.length() - codepoint.substringAfter(fold(s1), fold(s2)).length());
    }
}
