using System;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.value;
using StringValue = Saxon.Hej.value.StringValue;
using System.Globalization;

namespace Saxon.Api.Support
{
    /// <summary>
    /// A collation implemented using the .NET (International Components for Unicode (ICU)) CompareInfo class.
    /// </summary>
    public class ComparingCollation: SubstringMatcher, StringCollator
    {
        private readonly CompareInfo comparer;
        private readonly CompareOptions options;
        private readonly string collationURI;

        /// <summary>
        /// Create a ComparingCollation
        /// </summary>
        /// <param name="uri">The collation URI (which must match the name of the environment/culture
        /// and the desired comparison options)</param>
        /// <param name="comparer">CompareInfo object for the selected culture</param>
        /// <param name="options">Options for the chosen comparison</param>
        public ComparingCollation(string uri, CompareInfo comparer, CompareOptions options)
        {
            collationURI = uri;
            this.comparer = comparer;
            this.options = options;
        }


        /**
         * Get the URI of the collation.
         *
         * @return the collation URI
         */
        public string getCollationURI()
        {
            return collationURI;
        }

        /**
         * Compare two CharSequence objects to produce an integer result, equivalent to:
         * <p>(new Integer((o1.toString()).compareTo(o2.toString()))</p>
         *
         * @param o1 the first object
         * @param o2 the second object
         * @return &lt;0 if o1 &lt; o2; 0 if o1 == o2; &gt;0 if o1 &gt; 02.
         */

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            return comparer.Compare(o1.ToString(), o2.ToString(), options);
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            return comparer.Compare(s1.ToString(), s2.ToString(), options) == 0;
        }


        public bool isEqualToEmpty(UnicodeString s1)
        {
            return comparer.Compare(s1.ToString(), "", options) == 0;
        }

        /**
         * Test whether one string contains another in the sense of the XPath contains() function
         *
         * @param s1 the containing sring
         * @param s2 the contained string
         * @return true if s1 contains s2, as determined by the rules of the XPath contains() function.
         */

        public bool contains(UnicodeString s1, UnicodeString s2)
        {
            // CompareInfo.IndexOf returns 0 for an empty s2, so every string contains the empty
            // string.
            return comparer.IndexOf(s1.ToString(), s2.ToString(), options) >= 0;
        }

        /**
         * Test whether one string ends with another in the sense of the XPath ends-with() function
         *
         * @param s1 the containing string
         * @param s2 the contained string
         * @return true if s1 ends with s2, as determined by the rules of the XPath ends-with() function.
         */

        public bool endsWith(UnicodeString s1, UnicodeString s2)
        {
            return comparer.IsSuffix(s1.ToString(), s2.ToString(), options);
        }

        /**
         * Test whether one string starts with another in the sense of the XPath starts-with() function
         *
         * @param s1 the first string
         * @param s2 the second string
         * @return true if s1 starts with s2, as determined by the rules of the XPath starts-with() function.
         */

        public bool startsWith(UnicodeString s1, UnicodeString s2)
        {
            return comparer.IsPrefix(s1.ToString(), s2.ToString(), options);
        }

        /**
         * Return the part of a string after another in the sense of the XPath
         * substring-after() function
         *
         * @param s1 the containing string
         * @param s2 the contained string
         * @return the part of s1 that follows the first occurrence of s2
         */

        public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2)
        {
            string sb1 = s1.ToString();
            string sb2 = s2.ToString();
            int start = comparer.IndexOf(sb1, sb2, options);
            if (start < 0)
            {
                return EmptyUnicodeString.getInstance();
            }
            int len = sb2.Length;
            int end = start + len;
            // Under culture comparison the matched region need not have the length of s2. For
            // example, a precomposed letter can compare equal to a base letter plus a combining
            // mark. The length of s2 is tried first because it is the common case.
            if (end <= sb1.Length && comparer.Compare(sb1.Substring(start, len), sb2, options) == 0)
            {
                return StringView.of(sb1.Substring(end));
            }

            /*
             * The matched region under the collator need not have the length of s2,
             * so try progressively longer and shorter candidates.
             */

            int extra = 0;

            // extra grows by one on each pass, testing len+1, then len-1, then len+2, len-2, and
            // so on, with the longer candidate tried first. b2 stops the longer candidates before
            // they run past the end of s1, and b1 stops the shorter ones once the length would
            // drop below zero. Example: start 2, len 3, end 5, s1 of length 8. Extra 1 tests
            // lengths 4 and 2, and extra 3 sets b2. The loop ends at extra 4, where b1 also holds.
            while (true)
            {
                extra++;
                bool b1 = end - extra < start;
                bool b2 = end + extra >= sb1.Length;
                if (!b2 && comparer.Compare(sb1.Substring(start, len + extra), sb2, options) == 0)
                {
                    return StringView.of(sb1.Substring(end + extra));
                }
                if (!b1 && end - extra <= sb1.Length && comparer.Compare(sb1.Substring(start, len - extra), sb2, options) == 0)
                {
                    return StringView.of(sb1.Substring(end - extra));
                }
                if (b1 && b2) break;
            }

            // No candidate length compared equal, so the result matches the no-match case.
            return EmptyUnicodeString.getInstance();
        }

        private StringValue stringValueFrom(string s, int from)
        {
            return new StringValue(s.Substring(from));
        }

        /**
         * Return the part of a string before another in the sense of the XPath
         * substring-before() function
         *
         * @param s1 the containing string
         * @param s2 the contained string
         * @return the part of s1 that precedes the first occurrence of s2
         */

        public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2)
        {
            string sb1 = s1.ToString();
            string sb2 = s2.ToString();
            int start = comparer.IndexOf(sb1, sb2, options);
            if (start < 0)
            {
                return EmptyUnicodeString.getInstance();
            }
            // Only the start index is needed here, so, unlike substringAfter, no search over match
            // lengths is made.
            return StringView.of(sb1.Substring(0, start));
        }

        public AtomicMatchKey getCollationKey(UnicodeString value)
        {
            // The sort key is built with the same options as the comparisons, so keys ordered by
            // SortKey.Compare agree with compareStrings.
            return new SortKeyWrapper(comparer.GetSortKey(value.ToString(), options));
        }

        public AtomicMatchKey getCollationKey(string value)
        {
            return new SortKeyWrapper(comparer.GetSortKey(value, options));
        }

        /**
         * Wrapper class to enable a .NET SortKey to be treated as an AtomicMatchKey
         */

        private class SortKeyWrapper : AtomicMatchKey
        {

            private readonly SortKey key;

            public SortKeyWrapper(SortKey key)
            {
                this.key = key;
            }

            public int compareTo(Object other)
            {
                return System.Globalization.SortKey.Compare(key, ((SortKeyWrapper)other).key);
            }

            public override int GetHashCode()
            {
                byte[] data = key.KeyData;
                int c = 0x7d6a8521;
                for (int i = 0; i < data.Length; i++)
                {
                    // The shift amount is i & 0x1f, so it cycles through 0 to 31. Byte 32 shifts
                    // by 0 again and byte 33 by 1. Equal KeyData always gives equal hashes,
                    // consistent with equals.
                    c ^= data[i] << (i & 0x1f);
                }
                return c;
            }

            public long longHashCode()
            {
                int h = GetHashCode();
                return ((long)h << 32) | h;
            }

            public override bool Equals(Object obj)
            {
                if (!(obj is SortKeyWrapper))
                {
                    return false;
                }
                byte[] data1 = key.KeyData;
                byte[] data2 = ((SortKeyWrapper)obj).key.KeyData;
                // Keys of different length never match, so the byte loop runs only when the
                // lengths are equal. Comparing the bytes in reverse order does not change the
                // result.
                if (data1.Length != data2.Length)
                {
                    return false;
                }
                for (int i = data1.Length - 1; i >= 0; i--)
                {
                    if (data1[i] != data2[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public AtomicValue asAtomic()
            {
                // The raw key bytes serve as the atomic form, so two values match exactly when
                // their KeyData bytes are equal.
                return new Base64BinaryValue(key.KeyData);
            }
        }


    }
}
