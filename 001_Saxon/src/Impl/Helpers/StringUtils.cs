namespace Saxon.Impl.Helpers
{
    /// <summary>String helpers standing in for Java string methods that .NET lacks.</summary>
    public static class StringUtils
    {
        /// <summary>True if the strings are equal ignoring case, char by char as Java's equalsIgnoreCase does.</summary>
        public static bool stringEqualsIgnoreCase(string a, string b) => string.Equals(a, b, global::System.StringComparison.OrdinalIgnoreCase);

        /// <summary>The encoding of this name, as Java's Charset.forName; an unknown name is an ArgumentException.</summary>
        public static global::System.Text.Encoding EncodingForName(string name) => global::System.Text.Encoding.GetEncoding(name);
    }
}
