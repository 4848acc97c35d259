using System;

namespace Saxon.Hej.str
{
    /// <summary>The zero-length string.</summary>
    public sealed class EmptyUnicodeString : UnicodeString
    {
        /// <summary>
        /// A single shared instance; substring and economize return it.
        /// </summary>
        private static readonly EmptyUnicodeString THE_INSTANCE = new EmptyUnicodeString();

        private EmptyUnicodeString()
        {
        }

        public static EmptyUnicodeString getInstance()
        {
            return THE_INSTANCE;
        }

        public override long length()
        {
            return 0;
        }

        /// <summary>
        /// Every index is out of range.
        /// </summary>
        public override int codePointAt(long index)
        {
            throw new IndexOutOfRangeException("Index " + index + " in an empty string");
        }

        public override UnicodeString substring(long start, long end)
        {
            // Any range that passes checkRange is empty, so the same instance serves.
            checkRange(start, end);
            return this;
        }

        public override UnicodeString economize()
        {
            return this;
        }

        public override string ToString()
        {
            return "";
        }
    }
}
