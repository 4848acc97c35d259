using System;
using Saxon.Hej.z;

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
                    throw new InvalidOperationException("No more code points in the string");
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
