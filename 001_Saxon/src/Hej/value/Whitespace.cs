namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>
    /// XML whitespace (space, tab, newline, carriage return) handling: trimming, testing, and the
    /// three whitespace facet actions of XML Schema.
    /// </summary>
    public static class Whitespace
    {
        /// <summary>
        /// Facet action codes. Any other value leaves the string unchanged in
        /// applyWhitespaceNormalization.
        /// </summary>
        public const int PRESERVE = 0;
        public const int REPLACE = 1;
        public const int COLLAPSE = 2;

        /// <summary>
        /// Only these four count as whitespace. A no-break space and other Unicode spaces do not.
        /// </summary>
        public static bool isWhite(int c) => c == 0x20 || c == 0x09 || c == 0x0A || c == 0x0D;

        /// <summary>
        /// An empty string counts as all whitespace.
        /// </summary>
        public static bool isAllWhite(UnicodeString content)
        {
            long n = content.length();
            for (long i = 0; i < n; i++)
            {
                if (!isWhite(content.codePointAt(i)))
                {
                    return false;
                }
            }
            return true;
        }

        public static UnicodeString trim(UnicodeString s)
        {
            if (s == null)
            {
                return null;
            }
            long start = 0, end = s.length();
            while (start < end && isWhite(s.codePointAt(start)))
            {
                start++;
            }
            while (end > start && isWhite(s.codePointAt(end - 1)))
            {
                end--;
            }
            // The same instance is returned when nothing is trimmed. An all-white string gives an
            // empty substring.
            return start == 0 && end == s.length() ? s : s.substring(start, end);
        }

        public static string trim(string s)
        {
            // Trims the same four characters as isWhite. Null gives null.
            return s?.Trim(' ', '\t', '\n', '\r');
        }

        /// <summary>Replace each whitespace character by a space (the "replace" action).</summary>
        public static UnicodeString normalizeWhitespace(UnicodeString s)
        {
            // The length is unchanged, since each whitespace character becomes exactly one space.
            UnicodeBuilder sb = new UnicodeBuilder((int)s.length());
            long n = s.length();
            for (long i = 0; i < n; i++)
            {
                int c = s.codePointAt(i);
                sb.append(isWhite(c) ? ' ' : c);
            }
            return sb.toUnicodeString();
        }

        /// <summary>Trim, and reduce each inner run of whitespace to one space (the "collapse" action).</summary>
        public static UnicodeString collapseWhitespace(UnicodeString s)
        {
            UnicodeBuilder sb = new UnicodeBuilder((int)s.length());
            bool pendingSpace = false;
            long n = s.length();
            for (long i = 0; i < n; i++)
            {
                int c = s.codePointAt(i);
                if (isWhite(c))
                {
                    // A space is pending only after some output, so leading whitespace is dropped.
                    // A trailing pending space is never written, so "  a \t b  " gives "a b".
                    pendingSpace = !sb.isEmpty();
                }
                else
                {
                    if (pendingSpace)
                    {
                        sb.append(' ');
                        pendingSpace = false;
                    }
                    sb.append(c);
                }
            }
            return sb.toUnicodeString();
        }

        /// <summary>Iterates over the whitespace-separated tokens of a string, as xs:string values.</summary>
        public sealed class Tokenizer : AtomicIterator
        {
            private readonly UnicodeString input;
            private long position;

            public Tokenizer(UnicodeString input)
            {
                this.input = input;
            }

            public AtomicValue next()
            {
                // Skips whitespace, and returns null once only whitespace remains. The position
                // carries over between calls.
                long n = input.length();
                while (position < n && isWhite(input.codePointAt(position)))
                {
                    position++;
                }
                if (position >= n)
                {
                    return null;
                }
                long start = position;
                while (position < n && !isWhite(input.codePointAt(position)))
                {
                    position++;
                }
                // For example, " a  bc " yields "a" and then "bc".
                return new StringValue(input.substring(start, position));
            }
        }

        public static UnicodeString applyWhitespaceNormalization(int action, UnicodeString value)
        {
            switch (action)
            {
                case REPLACE:
                    return normalizeWhitespace(value);
                case COLLAPSE:
                    return collapseWhitespace(value);
                default:
                    return value;
            }
        }
    }
}
