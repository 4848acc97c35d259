namespace Saxon.Hej.om
{
    using System.Collections.Generic;

    /// <summary>A namespace resolver that knows only the predefined bindings: the xml prefix, and no default namespace.</summary>
    public sealed class DummyNamespaceResolver : NamespaceResolver
    {
        public static readonly DummyNamespaceResolver INSTANCE = new DummyNamespaceResolver();

        private DummyNamespaceResolver() { }

        public NamespaceUri getURIForPrefix(string prefix, bool useDefault) =>
            prefix.Length == 0 ? NamespaceUri.NULL : prefix == "xml" ? NamespaceUri.XML : null;

        public IEnumerator<string> iteratePrefixes() => new List<string> { "", "xml" }.GetEnumerator();
    }
}
