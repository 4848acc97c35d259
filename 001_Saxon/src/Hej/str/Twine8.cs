using System;

namespace Saxon.Hej.str
{
    /// <summary>A string whose code points are all below 256, one byte each.</summary>
    public class Twine8 : UnicodeString
    {
        private readonly byte[] bytes;

        /// <summary>Wraps the array, which must not be changed afterwards.</summary>
        public Twine8(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>Copies a string every character of which is below U+0100.</summary>
        public Twine8(string value)
        {
            bytes = new byte[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                // Checked before storing, since the byte cast would silently drop the high bits.
                // Surrogates are above 0xFF, so they are rejected too.
                if (value[i] > 0xFF)
                {
                    throw new ArgumentException("Character U+" + ((int)value[i]).ToString("X4") + " does not fit in 8 bits");
                }
                bytes[i] = (byte)value[i];
            }
        }

        /// <summary>The backing array itself, not a copy.</summary>
        public byte[] getByteArray()
        {
            // Writing to the returned array changes this string and every Slice8 taken from it.
            return bytes;
        }

        public override long length()
        {
            return bytes.Length;
        }

        public override int codePointAt(long index)
        {
            // No checkRange; an index outside the array throws IndexOutOfRangeException.
            return bytes[index];
        }

        public override UnicodeString substring(long start, long end)
        {
            checkRange(start, end);
            if (start == end)
            {
                return EmptyUnicodeString.getInstance();
            }
            // The full range returns this. Other ranges share the array through Slice8, with no
            // copy.
            if (start == 0 && end == bytes.Length)
            {
                return this;
            }
            return new Slice8(bytes, (int)start, (int)end);
        }

        public override long indexOf(int codePoint, long from)
        {
            // A negative from counts as 0.
            if (codePoint > 0xFF || from >= bytes.Length)
            {
                return -1;
            }
            return Array.IndexOf(bytes, (byte)codePoint, (int)Math.Max(from, 0));
        }

        public override UnicodeString economize()
        {
            return this;
        }

        public override string ToString()
        {
            return Slice8.latin1String(bytes, 0, bytes.Length);
        }
    }
}
