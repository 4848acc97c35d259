using System;

namespace Saxon.Hej.str
{
    /// <summary>A string that may hold any code point, including those above U+FFFF, one int each.</summary>
    public class Twine24 : UnicodeString
    {
        private readonly int[] codes;

        /// <summary>Wraps the array of code points, which must not be changed afterwards.</summary>
        public Twine24(int[] codes)
        {
            this.codes = codes;
        }

        public override long length()
        {
            return codes.Length;
        }

        public override int codePointAt(long index)
        {
            return codes[index];
        }

        public override UnicodeString substring(long start, long end)
        {
            checkRange(start, end);
            if (start == end)
            {
                return EmptyUnicodeString.getInstance();
            }
            if (start == 0 && end == codes.Length)
            {
                return this;
            }
            int[] part = new int[end - start];
            Array.Copy(codes, start, part, 0, part.Length);
            return new Twine24(part);
        }

        public override long indexOf(int codePoint, long from)
        {
            if (from >= codes.Length)
            {
                return -1;
            }
            return Array.IndexOf(codes, codePoint, (int)Math.Max(from, 0));
        }

        public override UnicodeString economize()
        {
            return this;
        }
    }
}
