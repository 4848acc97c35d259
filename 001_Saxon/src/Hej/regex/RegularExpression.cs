namespace Saxon.Hej.regex
{
    using System;
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>A compiled regular expression, with the operations the regex functions and schema facets need.</summary>
    public interface RegularExpression
    {
        /// <summary>True if the whole input matches the expression.</summary>
        bool matches(UnicodeString input);

        /// <summary>True if some substring of the input matches the expression.</summary>
        bool containsMatch(UnicodeString input);

        /// <summary>True if the expression matches a zero-length string.</summary>
        bool matchesEmptyString();

        /// <summary>Iterates over the input split into alternate non-matching and matching substrings.</summary>
        RegexIterator analyze(UnicodeString input);

        /// <summary>
        /// Replaces every match with the replacement string, in which <c>$N</c> stands for captured group N
        /// and <c>\$</c>, <c>\\</c> for the characters themselves (unless the flags include "q").
        /// </summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">FORX0004 if the replacement string is invalid</exception>
        UnicodeString replace(UnicodeString input, UnicodeString replacement);

        /// <summary>
        /// Replaces every match with the result of the function, given the matched substring and the
        /// captured groups (index 0 holding the whole match).
        /// </summary>
        UnicodeString replaceWith(UnicodeString input, Func<UnicodeString, UnicodeString[], UnicodeString> replacer);

        /// <summary>The substrings between matches, as xs:string values; none for a zero-length input.</summary>
        AtomicIterator tokenize(UnicodeString input);

        string getFlags();
    }
}
