namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.lib;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;

    /// <summary>
    /// Wraps a collation that ignores case: strings it finds equal are then ordered at the first
    /// position where they differ, upper case first or lower case first, else by code point.
    /// </summary>
    public class CaseFirstCollator : StringCollator
    {
        private readonly StringCollator baseCollator;
        private readonly bool upperFirst;
        private readonly string uri;

        public CaseFirstCollator(StringCollator baseCollator, bool upperFirst, string uri)
        {
            this.baseCollator = baseCollator;
            this.upperFirst = upperFirst;
            this.uri = uri;
        }

        /// <summary>A collation for case-order "upper-first" or "lower-first"; FOCH0002 for any other value.</summary>
        public static StringCollator makeCaseOrderedCollator(string uri, StringCollator stringCollator, string caseOrder)
        {
            switch (caseOrder)
            {
                case "upper-first":
                    return new CaseFirstCollator(stringCollator, true, uri);
                case "lower-first":
                    return new CaseFirstCollator(stringCollator, false, uri);
                default:
                    throw new XPathException("case-order must be upper-first, lower-first or #default", "FOCH0002");
            }
        }

        public string getCollationURI()
        {
            return uri;
        }

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            int c = baseCollator.compareStrings(o1, o2);
            if (c != 0)
            {
                return c;
            }
            for (long i = 0; i < o1.length() && i < o2.length(); i++)
            {
                int a = o1.codePointAt(i), b = o2.codePointAt(i);
                if (a != b)
                {
                    bool aFirst = upperFirst ? char.IsUpper(char.ConvertFromUtf32(a), 0) : char.IsLower(char.ConvertFromUtf32(a), 0);
                    bool bFirst = upperFirst ? char.IsUpper(char.ConvertFromUtf32(b), 0) : char.IsLower(char.ConvertFromUtf32(b), 0);
                    if (aFirst != bFirst)
                    {
                        return aFirst ? -1 : 1;
                    }
                    return a.CompareTo(b);
                }
            }
            return o1.length().CompareTo(o2.length());
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            return compareStrings(s1, s2) == 0;
        }

        /// <summary>Only identical strings compare equal here, so the codepoint key serves.</summary>
        public AtomicMatchKey getCollationKey(UnicodeString s)
        {
            return CodepointCollator.getInstance().getCollationKey(s);
        }
    }
}
