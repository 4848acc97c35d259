namespace Saxon.Hej.regex
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Iterates over a string split by a regular expression into alternate non-matching and matching
    /// substrings, giving access to the captured groups of each match.
    /// </summary>
    public interface RegexIterator : SequenceIterator
    {
        new StringValue next();

        Item SequenceIterator.next() => next();

        /// <summary>True if the current substring is a match.</summary>
        bool isMatching();

        /// <summary>The number of capturing groups in the expression, not counting group 0.</summary>
        int getNumberOfGroups();

        /// <summary>
        /// The value of a captured group of the current match (0 for the whole match); a zero-length string
        /// if the group took no part in it, null if the current substring is not a match.
        /// </summary>
        UnicodeString getRegexGroup(int number);

        /// <summary>
        /// Reports the current match to the handler as text interleaved with the start and end of each
        /// captured group, nested as the groups are nested in the expression.
        /// </summary>
        void processMatchingSubstring(RegexMatchHandler action);
    }
}
