namespace Saxon.Hej.serialize.charcode
{
    /// <summary>Which code points XML allows.</summary>
    public static class XMLCharacterData
    {
        /// <summary>True if the code point is allowed in an XML 1.1 document (any character but NUL, surrogates, U+FFFE and U+FFFF).</summary>
        public static bool isValid11(int c) => (c >= 1 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF);
    }
}
