using System;

namespace Saxon.Hej.str
{
    /// <summary>A range of a byte array shared with another string, each byte one code point below 256.</summary>
    public class Slice8 : UnicodeString
    {
        /// <summary>
        /// The array is shared, not copied, and stays reachable while the slice lives. economize
        /// copies just the slice so the whole array can be released.
        /// </summary>
        private readonly byte[] bytes;
        private readonly int start;
        private readonly int end;

        public Slice8(byte[] bytes, int start, int end)
        {
            this.bytes = bytes;
            this.start = start;
            this.end = end;
        }

        /// <summary>A new array holding the code points of the slice.</summary>
        public byte[] asByteArray()
        {
            byte[] copy = new byte[end - start];
            Array.Copy(bytes, start, copy, 0, copy.Length);
            return copy;
        }

        public override long length()
        {
            return end - start;
        }

        public override int codePointAt(long index)
        {
            if (index < 0 || index >= end - start)
            {
                throw new IndexOutOfRangeException("Index " + index + " in a string of length " + (end - start));
            }
            return bytes[start + index];
        }

        public override UnicodeString substring(long from, long to)
        {
            checkRange(from, to);
            if (from == to)
            {
                return EmptyUnicodeString.getInstance();
            }
            // from and to are relative to the slice. Example: on a slice over 10..20,
            // substring(2,5) covers array positions 12..15.
            return new Slice8(bytes, start + (int)from, start + (int)to);
        }

        public override UnicodeString economize()
        {
            return new Twine8(asByteArray());
        }

        public override string ToString()
        {
            return latin1String(bytes, start, end - start);
        }

        internal static string latin1String(byte[] bytes, int offset, int count)
        {
            // Latin-1 maps each byte to the char with the same value, matching the
            // one-byte-per-code-point rule.
            return System.Text.Encoding.Latin1.GetString(bytes, offset, count);
        }
    }
}
