namespace Saxon.Hej.str
{
    /// <summary>Frequently used string constants.</summary>
    public static class StringConstants
    {
        /// <summary>
        /// Shared instances; UnicodeChar keeps only a readonly code point.
        /// </summary>
        public static readonly UnicodeString SINGLE_SPACE = new UnicodeChar(' ');
        public static readonly UnicodeString NEWLINE = new UnicodeChar('\n');
        public static readonly UnicodeString TRUE = Latin1.of("true");
    }
}
