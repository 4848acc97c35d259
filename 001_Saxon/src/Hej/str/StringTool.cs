using System;
using Saxon.Hej.z;
using Saxon.Ejava.util;

namespace Saxon.Hej.str
{
    /// <summary>Helpers that move between .NET strings and code points.</summary>
    public static class StringTool
    {
        /// <summary>Iterates over the code points of a .NET string, joining surrogate pairs; a lone surrogate comes out as itself.</summary>
        public static IntIterator codePoints(string value)
        {
            return new StringCodePoints(value);
        }

        public static UnicodeString fromCharSequence(string value)
        {
            return StringView.of(value);
        }

        /// <summary>Appends count copies of a character; nothing when count is zero or less.</summary>
        public static void appendRepeated(Saxon.Ejava.lang.StringBuilder builder, char ch, int count)
        {
            for (int i = 0; i < count; i++)
            {
                builder.append(ch);
            }
        }

        /// <summary>Inserts count copies of a character at the start; nothing when count is zero or less.</summary>
        public static void prependRepeated(Saxon.Ejava.lang.StringBuilder builder, char ch, int count)
        {
            if (count > 0)
            {
                builder.insert(0, new string(ch, count));
            }
        }

        private sealed class StringCodePoints : IntIterator
        {
            private readonly string value;
            private int pos;

            public StringCodePoints(string value)
            {
                this.value = value;
            }

            public bool hasNext()
            {
                return pos < value.Length;
            }

            public int next()
            {
                if (pos >= value.Length)
                {
                    throw new NoSuchElementException("No more code points in the string");
                }
                char c = value[pos++];
                if (char.IsHighSurrogate(c) && pos < value.Length && char.IsLowSurrogate(value[pos]))
                {
                    return char.ConvertToUtf32(c, value[pos++]);
                }
                return c;
            }
        }
    }
}
