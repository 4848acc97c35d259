using System;

namespace Saxon.Hej.str
{
    /// <summary>A view of a .NET string known to hold no surrogates, so each char is one code point.</summary>
    public class BMPString : UnicodeString
    {
        private readonly string value;

        /// <summary>
        /// Skips the surrogate scan. substring uses it because a slice of a surrogate-free string
        /// has no surrogates either.
        /// </summary>
        private BMPString(string value)
        {
            this.value = value;
        }

        /// <summary>Wraps a string; fails if it holds a surrogate.</summary>
        public static BMPString of(string value)
        {
            foreach (char c in value)
            {
                if (char.IsSurrogate(c))
                {
                    throw new ArgumentException("String holds a surrogate, so it is not a BMP string");
                }
            }
            return new BMPString(value);
        }

        public override long length()
        {
            return value.Length;
        }

        public override int codePointAt(long index)
        {
            // Range checking is left to the string indexer, which throws IndexOutOfRangeException.
            return value[(int)index];
        }

        public override UnicodeString substring(long start, long end)
        {
            checkRange(start, end);
            return new BMPString(value.Substring((int)start, (int)(end - start)));
        }

        public override long indexOf(int codePoint, long from)
        {
            // Code points above 0xFFFF cannot be present. A negative from counts as 0.
            if (codePoint > 0xFFFF || from >= value.Length)
            {
                return -1;
            }
            return value.IndexOf((char)codePoint, (int)Math.Max(from, 0));
        }

        public override string ToString()
        {
            return value;
        }
    }
}
