namespace Saxon.Hej.serialize.charcode
{
    /// <summary>The UTF-8 encoding of characters.</summary>
    public static class UTF8CharacterSet
    {
        /// <summary>
        /// Writes to the buffer the UTF-8 bytes of the character c, which with a high surrogate is the pair
        /// (c, next) and otherwise c alone, and returns how many bytes were written (1 to 4); a low surrogate
        /// gives none, its bytes being those written with the high surrogate before it.
        /// </summary>
        public static int getUTF8Encoding(char c, char next, byte[] bytes)
        {
            if (char.IsLowSurrogate(c))
            {
                return 0;
            }
            int cp = char.IsHighSurrogate(c) && char.IsLowSurrogate(next) ? char.ConvertToUtf32(c, next) : c;
            if (cp < 0x80)
            {
                bytes[0] = (byte)cp;
                return 1;
            }
            if (cp < 0x800)
            {
                bytes[0] = (byte)(0xC0 | (cp >> 6));
                bytes[1] = (byte)(0x80 | (cp & 0x3F));
                return 2;
            }
            if (cp < 0x10000)
            {
                bytes[0] = (byte)(0xE0 | (cp >> 12));
                bytes[1] = (byte)(0x80 | ((cp >> 6) & 0x3F));
                bytes[2] = (byte)(0x80 | (cp & 0x3F));
                return 3;
            }
            bytes[0] = (byte)(0xF0 | (cp >> 18));
            bytes[1] = (byte)(0x80 | ((cp >> 12) & 0x3F));
            bytes[2] = (byte)(0x80 | ((cp >> 6) & 0x3F));
            bytes[3] = (byte)(0x80 | (cp & 0x3F));
            return 4;
        }
    }
}
