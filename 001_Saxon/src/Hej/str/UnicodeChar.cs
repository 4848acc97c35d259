using System;

namespace Saxon.Hej.str
{
    /// <summary>A string of exactly one code point.</summary>
    public class UnicodeChar : UnicodeString
    {
        /// <summary>
        /// Not validated, so any int is stored as given.
        /// </summary>
        private readonly int codePoint;

        public UnicodeChar(int codePoint)
        {
            this.codePoint = codePoint;
        }

        public override long length()
        {
            return 1;
        }

        public override int codePointAt(long index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException("Index " + index + " in a string of length 1");
            }
            return codePoint;
        }

        public override UnicodeString substring(long start, long end)
        {
            checkRange(start, end);
            // Any non-empty range within length 1 is the whole string.
            return start == end ? EmptyUnicodeString.getInstance() : this;
        }

        public override UnicodeString economize()
        {
            return this;
        }
    }
}
