namespace Saxon.Impl.Helpers
{
    /// <summary>String helpers standing in for Java string methods that .NET lacks.</summary>
    public static class StringUtils
    {
        /// <summary>True if the strings are equal ignoring case, char by char as Java's equalsIgnoreCase does.</summary>
        public static bool stringEqualsIgnoreCase(string a, string b) => string.Equals(a, b, global::System.StringComparison.OrdinalIgnoreCase);
    }
}
