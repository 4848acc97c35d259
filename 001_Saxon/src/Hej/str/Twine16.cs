using System;

namespace Saxon.Hej.str
{
    /// <summary>A string whose code points are all in the Basic Multilingual Plane (no surrogates), one char each.</summary>
    public class Twine16 : UnicodeString
    {
        private readonly char[] chars;

        /// <summary>Wraps the array, which must hold no surrogates and must not be changed afterwards.</summary>
        public Twine16(char[] chars)
        {
            this.chars = chars;
        }

        public override long length()
        {
            return chars.Length;
        }

        public override int codePointAt(long index)
        {
            return chars[index];
        }

        public override UnicodeString substring(long start, long end)
        {
            checkRange(start, end);
            if (start == 0 && end == chars.Length)
            {
                return this;
            }
            if (start == end)
            {
                return EmptyUnicodeString.getInstance();
            }
            char[] part = new char[end - start];
            Array.Copy(chars, start, part, 0, part.Length);
            return new Twine16(part);
        }

        public override long indexOf(int codePoint, long from)
        {
            if (codePoint > 0xFFFF || from >= chars.Length)
            {
                return -1;
            }
            return Array.IndexOf(chars, (char)codePoint, (int)Math.Max(from, 0));
        }

        public override UnicodeString economize()
        {
            return this;
        }

        public override string ToString()
        {
            return new string(chars);
        }
    }
}
