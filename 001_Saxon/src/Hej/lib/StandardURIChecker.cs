namespace Saxon.Hej.lib
{
    using System;

    /// <summary>Checks that a string is a valid URI reference, absolute or relative (as xs:anyURI values are, once spaces are escaped).</summary>
    public sealed class StandardURIChecker
    {
        private static readonly StandardURIChecker instance = new StandardURIChecker();

        private StandardURIChecker() { }

        public static StandardURIChecker getInstance() => instance;

        public bool isValidURI(string value) =>
            Uri.TryCreate(value.Trim().Replace(" ", "%20"), UriKind.RelativeOrAbsolute, out _);
    }
}
