namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.lib;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>The Unicode codepoint collation: strings ordered by code point, equal only when identical.</summary>
    public class CodepointCollator : SubstringMatcher
    {
        /// <summary>
        /// One shared instance serves every caller; the class holds no state.
        /// </summary>
        private static readonly CodepointCollator theInstance = new CodepointCollator();

        public static CodepointCollator getInstance()
        {
            return theInstance;
        }

        public string getCollationURI()
        {
            return NamespaceConstant.CODEPOINT_COLLATION_URI;
        }

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            return o1.compareTo(o2);
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            return s1.Equals(s2);
        }

        /// <summary>The key is the string itself, as an xs:string value.</summary>
        public AtomicMatchKey getCollationKey(UnicodeString s)
        {
            return new StringValue(s.tidy());
        }

        public bool contains(UnicodeString s1, UnicodeString s2)
        {
            return indexOf(s1, s2) >= 0;
        }

        public bool startsWith(UnicodeString s1, UnicodeString s2)
        {
            // The length test comes first, so matchesAt never reads past the end of s1.
            return s2.length() <= s1.length() && matchesAt(s1, s2, 0);
        }

        public bool endsWith(UnicodeString s1, UnicodeString s2)
        {
            // Negative when s2 is longer than s1: lengths 3 and 5 give -2, which means no match.
            long start = s1.length() - s2.length();
            return start >= 0 && matchesAt(s1, s2, start);
        }

        public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2)
        {
            long i = indexOf(s1, s2);
            // With an empty s2 the match is at 0, so the result is empty; with no match it is
            // empty too.
            return i < 0 ? EmptyUnicodeString.getInstance() : s1.substring(0, i);
        }

        public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2)
        {
            long i = indexOf(s1, s2);
            // Resumes just after the first match: "abcabc" searched for "b" matches at 1, giving
            // "cabc".
            return i < 0 ? EmptyUnicodeString.getInstance() : s1.substring(i + s2.length());
        }

        private static long indexOf(UnicodeString s1, UnicodeString s2)
        {
            // Stops once fewer than s2.length() positions remain; an empty s2 matches at 0.
            for (long i = 0; i + s2.length() <= s1.length(); i++)
            {
                if (matchesAt(s1, s2, i))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool matchesAt(UnicodeString s1, UnicodeString s2, long start)
        {
            for (long j = 0; j < s2.length(); j++)
            {
                // Equal only when every code point is identical; there is no folding of any kind.
                if (s1.codePointAt(start + j) != s2.codePointAt(j))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
