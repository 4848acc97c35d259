using System.Globalization;
using Saxon.Eej.expr.sort;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.util;

namespace Saxon.Impl.Helpers;

public static class DotNetCollationFactory {


    

    /**
     * Make a collation by interpreting a collation URI
     *
     * @param uri    the collation URI to be interpreted
     * @param config For internal use. May be null.
     * @return the collation
     * @throws XPathException if the collation URI is recognized but contains errors
     */

    public static StringCollator makeCollation(Configuration config,
                                                        string uri, Properties props)  {
        // The standard URI http://saxon.sf.net/collation provides access to the widest range of collation options
        // http://www.w3.org/2013/collation/UCA provides access to options supported by the ICU collator
        if (uri.StartsWith("http://www.w3.org/2013/collation/UCA")) {
            // URIs with this prefix go to the ICU-backed collator, and none of the property checks
            // below are applied to them.
            return new UcaCollatorUsingIcu(uri);
        } else {
            // Saxon saxonCollation URI.

            // Supported parameters:
            // lang - a culture code recognized by CultureInfo
            // strength, ignore-case, ignore-modifiers, ignore-symbols, ignore-width, case-order, alphanumeric
            // If no lang is supplied, culture-dependent text comparison based on the current culture is assumed.

            StringCollator noparams = null;
            // The rules property is rejected outright rather than ignored.
            if (props.getProperty("rules") != null) {
                throw new XPathException("Rules parameter is not supported in collation URIs on SaxonCS");
            }

            CompareInfo comparer;
            CompareOptions options;
            
            // Java:   UCA Root;       en-US;          en           en_GB            en-US-u-co-file    en-GB-u-co-file    en-u-co-file
            // C#:     InvariantCulture; English(U.S.); English; English(U.K.); InvariantCulture, English(U.S.), English, English(U.K.)
            
            string lang = props.getProperty("lang");
            // A supplied lang is turned into a specific culture, so a neutral code such as "en"
            // resolves to a concrete regional culture; without lang the comparison follows the
            // current culture of the calling thread.
            if (lang != null) {
                comparer = CultureInfo.CreateSpecificCulture(lang).CompareInfo;
            } else {
                comparer = CultureInfo.CurrentCulture.CompareInfo;
            }
            options = CompareOptions.None;

            // Strength sets the baseline option flags; the ignore-* properties below can only add
            // flags to it. For example, strength=secondary plus ignore-modifiers=yes gives
            // IgnoreCase|IgnoreWidth|IgnoreNonSpace, the same set as primary.
            string strength = props.getProperty("strength");
            if (strength != null && options == CompareOptions.None) {
                switch (strength) {
                    case "primary":
                        options = CompareOptions.IgnoreCase |
                                  CompareOptions.IgnoreNonSpace |
                                  CompareOptions.IgnoreWidth;
                        break;
                    case "secondary":
                        options = CompareOptions.IgnoreCase |
                                  CompareOptions.IgnoreWidth;
                        break;
                    case "tertiary":
                        options = CompareOptions.IgnoreWidth;
                        break;
                    case "identical":
                        options = CompareOptions.None;
                        break;
                    default:
                        throw new XPathException("strength must be primary, secondary, tertiary, or identical");
                }
            }

            // A value of "no" clears nothing, so strength=primary with ignore-case=no still
            // ignores case; any value other than yes or no is an error.
            var ignoreCase = props.getProperty("ignore-case");
            if (ignoreCase != null) {
                if (ignoreCase == "yes") {
                    options |= CompareOptions.IgnoreCase;
                } else if (ignoreCase != "no") {
                    throw new XPathException("ignore-case must be yes or no");
                }
            }

            var ignoreAccents = props.getProperty("ignore-modifiers");
            if (ignoreAccents != null) {
                if (ignoreAccents == "yes") {
                    options |= CompareOptions.IgnoreNonSpace;
                } else if (ignoreAccents != "no") {
                    throw new XPathException("ignore-modifiers must be yes or no");
                }
            }

            var ignorePunct = props.getProperty("ignore-symbols");
            if (ignorePunct != null) {
                if (ignorePunct == "yes") {
                    options |= CompareOptions.IgnoreSymbols;
                } else if (ignorePunct != "no") {
                    throw new XPathException("ignore-symbols must be yes or no");
                }
            }

            var ignoreWidth = props.getProperty("ignore-width");
            if (ignoreWidth != null) {
                if (ignoreWidth == "yes") {
                    options |= CompareOptions.IgnoreWidth;
                } else if (ignoreWidth != "no") {
                    throw new XPathException("ignore-width must be yes or no");
                }
            }

            // This is the base culture comparator that the case-order and alphanumeric steps may
            // replace or wrap.
            if (noparams == null) {
                noparams = new DotNetComparator(uri, comparer, options);
            }

            // collator now ineffective
            var caseOrder = props.getProperty("case-order");
            // For an explicit case order the base comparator is rebuilt with IgnoreCase and
            // handed, with the case-order value, to the case-first wrapper.
            if (caseOrder != null && caseOrder != "#default") {
                options |= CompareOptions.IgnoreCase;
                noparams = new DotNetComparator(uri, comparer, options);
                noparams = CaseFirstCollator.makeCaseOrderedCollator(uri, noparams, caseOrder);
            }

            // If requested with saxon:alphanumeric=yes, wrap the collator to make an alphanumeric collator.

            // With this attribute, strings are compared in such a way that embedded numbers are compared
            // numerically rather than as strings. So, for example, with this option , "A-10" comes
            // after "A-9", but with standard text comparison it comes before "A-9".

            // The option saxon:alphanumeric="codepoint" causes the collation to use unicode codepoint order
            // in comparing the sections of text that are not numeric.
            string alphaOption = props.getProperty("alphanumeric");
            // With "yes" the comparator built so far is wrapped; with "codepoint" it is discarded
            // and a codepoint collator is wrapped instead, so lang and the ignore-* flags then
            // play no part.
            if (alphaOption != null && !"no".Equals(alphaOption)) {
                if ("yes".Equals(alphaOption)) {
                    noparams = new AlphanumericCollator(noparams);
                } else if ("codepoint".Equals(alphaOption)) {
                    noparams = new AlphanumericCollator(CodepointCollator.getInstance());
                } else {
                    throw new XPathException("alphanumeric must be yes, no, or codepoint");
                }
            }

            return noparams;
        }

    }
}


/// <summary>
/// Every operation converts its UnicodeString arguments to .NET strings and delegates to the stored
/// CompareInfo with the stored options, so ordering, equality, substring matching and collation
/// keys all follow one set of rules.
/// </summary>
public class DotNetComparator: SubstringMatcher, StringCollator {

    private readonly CompareInfo comparer;
    private readonly CompareOptions options;
    private readonly string collationURI;

    public DotNetComparator(string uri, CompareInfo comparer, CompareOptions options) {
        collationURI = uri;
        this.comparer = comparer;
        this.options = options;
    }

    public string getCollationURI() {
        return collationURI;
    }

    public int compareStrings(UnicodeString o1, UnicodeString o2) {
        return comparer.Compare(o1.ToString(), o2.ToString(), options);
    }

    public bool comparesEqual(UnicodeString s1, UnicodeString s2) {
        return comparer.Compare(s1.ToString(), s2.ToString(), options) == 0;
    }

    /// <summary>
    /// Because equality goes through Compare, a string whose every character is ignored under the
    /// options counts as empty.
    /// </summary>
    public bool isEqualToEmpty(UnicodeString s1) {
        return comparesEqual(s1, EmptyUnicodeString.getInstance());
    }

    public bool contains(UnicodeString s1, UnicodeString s2) {
        return comparer.IndexOf(s1.ToString(), s2.ToString(), options) >= 0;
    }

    public bool endsWith(UnicodeString s1, UnicodeString s2) {
        return comparer.IsSuffix(s1.ToString(), s2.ToString(), options);
    }

    public bool startsWith(UnicodeString s1, UnicodeString s2) {
        return comparer.IsPrefix(s1.ToString(), s2.ToString(), options);
    }


    /// <summary>
    /// The match found by IndexOf may cover a different number of characters than the search
    /// string, because ignored or width-folded characters make lengths differ, so the end of the
    /// match has to be found before the remainder can be returned.
    /// </summary>
    public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2) {
        var s = s1.ToString();
        var start = s2.ToString();
        var i = comparer.IndexOf(s, start, options);
        if (i < 0) {
            return EmptyUnicodeString.getInstance();
        }
        var e = i + start.Length;
        // First guess: the match is exactly as long as the search string.
        if (e <= s.Length && comparer.Compare(s.Substring(i, e - i), start, options) == 0) {
            return StringView.of(s.Substring(e));
        }
        var index = 0;
        bool isBeforeBeginRegion;
        bool isAfterEndRegion;
        // Widens the guess one step at a time, first trying an end one step further out and then
        // one step further in, until both directions leave the string. For example, with
        // IgnoreSymbols, s="a.bc" and start="ab": i=0 and e=2; "a." fails; at index 1, "a.b"
        // matches, so "c" is returned.
        do {
            index++;
            isBeforeBeginRegion = e - index < i;
            isAfterEndRegion = e + index >= s.Length;
            if (!isAfterEndRegion &&
                comparer.Compare(s.Substring(i, e + index - i), start, options) == 0) {
                return StringView.of(s.Substring(e + index));
            }

            if (!isBeforeBeginRegion && e - index <= s.Length &&
                comparer.Compare(s.Substring(i, e - index - i), start, options) == 0) {
                return StringView.of(s.Substring(e - index));
            }
        } while (!(isBeforeBeginRegion && isAfterEndRegion));

        // No candidate end point produced an equal substring.
        return EmptyUnicodeString.getInstance();

    }

    private StringValue stringValueFrom(string s, int from) {
        return new StringValue(s.Substring(from));
    }

    /// <summary>
    /// Only the start of the match matters here, so the length mismatch handled in substringAfter
    /// does not arise.
    /// </summary>
    public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2) {
        var s = s1.ToString();
        var start = s2.ToString();
        var i = comparer.IndexOf(s, start, options);
        if (i < 0) {
            return EmptyUnicodeString.getInstance();
        } else {
            return StringView.of(s.Substring(0, i));
        }
    }


    /// <summary>
    /// Keys are SortKeys built with the same CompareInfo and options, so comparing two keys gives
    /// the same ordering as compareStrings on the source strings.
    /// </summary>
    public AtomicMatchKey getCollationKey(UnicodeString value) {
        return new SortKeyWrapper(comparer.GetSortKey(value.ToString(), options));
    }

    public AtomicMatchKey getCollationKey(string value) {
        return new SortKeyWrapper(comparer.GetSortKey(value, options));
    }

    private class SortKeyWrapper : AtomicMatchKey {
        private readonly SortKey key;

        public SortKeyWrapper(SortKey key) {
            this.key = key;
        }

        /// <summary>
        /// The argument must be another SortKeyWrapper; any other type fails the cast with an
        /// exception.
        /// </summary>
        public int compareTo(object other) {
            return SortKey.Compare(key, ((SortKeyWrapper) other).key);
        }

        /// <summary>
        /// XORs each key byte, shifted left by its position, into a seed. The byte is promoted to
        /// int, so the shift count is effectively taken modulo 32; at i=33 the byte is shifted by
        /// 1.
        /// </summary>
        public override int GetHashCode() {
            var bytes = key.KeyData;
            var hash = 2104132897;
            for (var i = 0; i < bytes.Length; i++) {
                hash = hash ^ (bytes[i] << (i & 0x3f));
            }

            return hash;
        }

        /// <summary>
        /// Same scheme with a 64-bit seed. The shifted byte is still an int and is widened to long
        /// before the XOR, so the shift count is again effectively modulo 32.
        /// </summary>
        public long longHashCode() {
            var bytes = key.KeyData;
            var hash = 9037181980556399420L;
            for (var i = 0; i < bytes.Length; i++) {
                hash = hash ^ (bytes[i] << (i & 0x3f));
            }

            return hash;
        }

        /// <summary>
        /// Equality is byte-for-byte equality of the key data, which keeps it consistent with both
        /// hash methods: equal keys produce equal hashes.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is SortKeyWrapper)) {
                return false;
            }

            var key1 = key.KeyData;
            var key2 = ((SortKeyWrapper) obj).key.KeyData;
            if (key1.Length != key2.Length) {
                return false;
            }

            for (var i = key1.Length - 1; i >= 0; i--) {
                if (key1[i] != key2[i]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Exposes the raw key bytes as a base64Binary atomic value.
        /// </summary>
        public AtomicValue asAtomic() {
            return new Base64BinaryValue(key.KeyData);
        }
    }
}
