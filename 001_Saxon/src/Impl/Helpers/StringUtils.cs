namespace Saxon.Impl.Helpers
{
    /// <summary>String helpers standing in for Java string methods that .NET lacks.</summary>
    public static class StringUtils
    {
        /// <summary>True if the strings are equal ignoring case, char by char as Java's equalsIgnoreCase does.</summary>
        public static bool stringEqualsIgnoreCase(string a, string b) => string.Equals(a, b, global::System.StringComparison.OrdinalIgnoreCase);

        /// <summary>The encoding of this name; an unknown name is an IOException, as Java's String.getBytes(charsetName) reports it.</summary>
        public static global::System.Text.Encoding EncodingForName(string name)
        {
            try
            {
                return global::System.Text.Encoding.GetEncoding(name);
            }
            catch (global::System.ArgumentException)
            {
                throw new global::System.IO.IOException("Unsupported encoding " + name);
            }
        }
    }
}
