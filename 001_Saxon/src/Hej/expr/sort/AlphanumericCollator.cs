namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using System.Numerics;
    using Saxon.Hej.lib;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// A collation that splits strings into runs of ASCII digits and other characters, compares the
    /// digit runs as integers and the other runs with a base collation, so "A-9" sorts before "A-10".
    /// </summary>
    public class AlphanumericCollator : StringCollator
    {
        private readonly StringCollator baseCollator;

        public AlphanumericCollator(StringCollator baseCollator)
        {
            this.baseCollator = baseCollator;
        }

        public string getCollationURI()
        {
            // The base URI is escaped so its own characters cannot break up this URI's parameter
            // list.
            return NamespaceConstant.SAXON + "collation?alphanumeric=yes;base=" +
                   global::System.Uri.EscapeDataString(baseCollator.getCollationURI());
        }

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            List<UnicodeString> a = split(o1), b = split(o2);
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                int c;
                if (isDigits(a[i]) && isDigits(b[i]))
                {
                    c = toInteger(a[i]).CompareTo(toInteger(b[i]));
                }
                else
                {
                    c = baseCollator.compareStrings(a[i], b[i]);
                }
                if (c != 0)
                {
                    return c;
                }
            }
            // When all shared runs are equal, the string with fewer runs sorts first. The empty
            // string sorts before any non-empty one.
            return a.Count.CompareTo(b.Count);
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            return compareStrings(s1, s2) == 0;
        }

        /// <summary>A key made of the base collation's keys of the text runs and the values of the digit runs.</summary>
        public AtomicMatchKey getCollationKey(UnicodeString s)
        {
            List<object> parts = new List<object>();
            foreach (UnicodeString run in split(s))
            {
                parts.Add(isDigits(run) ? toInteger(run) : baseCollator.getCollationKey(run));
            }
            return new Key(parts, s);
        }

        private static bool isDigit(int c) => c >= '0' && c <= '9';

        /// <summary>
        /// Checking only the first code point is enough because every run is non-empty and all
        /// digits or all non-digits.
        /// </summary>
        private static bool isDigits(UnicodeString s) => isDigit(s.codePointAt(0));

        /// <summary>
        /// BigInteger lets digit runs of any length compare without overflow. Leading zeros drop
        /// out, so "007" and "7" compare equal.
        /// </summary>
        private static BigInteger toInteger(UnicodeString s) => BigInteger.Parse(s.ToString());

        /// <summary>Alternate runs of digits and non-digits; no run is empty.</summary>
        private static List<UnicodeString> split(UnicodeString s)
        {
            List<UnicodeString> runs = new List<UnicodeString>();
            long start = 0;
            // An empty string gives no runs at all.
            for (long i = 1; i <= s.length(); i++)
            {
                // Testing i == s.length() first means codePointAt(i) is never read past the end.
                // Only ASCII 0-9 count as digits, so "A-10" splits into "A-" and "10".
                if (i == s.length() || isDigit(s.codePointAt(i)) != isDigit(s.codePointAt(start)))
                {
                    runs.Add(s.substring(start, i));
                    start = i;
                }
            }
            return runs;
        }

        private sealed class Key : AtomicMatchKey
        {
            private readonly List<object> parts;
            private readonly UnicodeString original;

            public Key(List<object> parts, UnicodeString original)
            {
                this.parts = parts;
                this.original = original;
            }

            /// <summary>
            /// Keys that are equal may come from different strings, such as "A7" and "A007". Each
            /// key keeps its own original.
            /// </summary>
            public AtomicValue asAtomic() => new StringValue(original);

            public override bool Equals(object obj)
            {
                if (!(obj is Key k) || k.parts.Count != parts.Count)
                {
                    return false;
                }
                for (int i = 0; i < parts.Count; i++)
                {
                    if (!parts[i].Equals(k.parts[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            public override int GetHashCode()
            {
                int h = parts.Count;
                foreach (object p in parts)
                {
                    // Combines the parts' own hashes, so the hash agrees with Equals as long as
                    // the base collator's keys keep that rule.
                    h = h * 31 + p.GetHashCode();
                }
                return h;
            }
        }
    }
}
