namespace Saxon.Api
{
    using System;
    using Saxon.Hej.om;

    /// <summary>
    /// An expanded name: a namespace URI and a local name, with the prefix kept for display only.
    /// Two QNames are equal when their URI and local name are equal, whatever their prefixes.
    /// </summary>
    [Serializable]
    public sealed class QName
    {
        private readonly StructuredQName sqName;

        /// <summary>Make a name in the given namespace from a lexical name, <c>local</c> or <c>prefix:local</c>.</summary>
        public QName(string uri, string lexical)
        {
            int colon = lexical.IndexOf(':');
            sqName = colon < 0
                ? new StructuredQName("", uri ?? "", lexical)
                : new StructuredQName(lexical.Substring(0, colon), uri ?? "", lexical.Substring(colon + 1));
        }

        public QName(string prefix, string uri, string local)
        {
            sqName = new StructuredQName(prefix ?? "", uri ?? "", local);
        }

        public QName(StructuredQName name)
        {
            sqName = name;
        }

        /// <summary>Make a name from Clark notation, <c>{uri}local</c> or <c>local</c>.</summary>
        public static QName FromClarkName(string expandedName) => new QName(StructuredQName.fromClarkName(expandedName));

        /// <summary>Make a name from an EQName, <c>Q{uri}local</c> or <c>local</c>.</summary>
        public static QName FromEQName(string eqName) => new QName(StructuredQName.fromEQName40(eqName));

        public string Prefix => sqName.getPrefix();

        public string Uri => sqName.getNamespaceUri().ToString();

        public NamespaceUri NamespaceUri => sqName.getNamespaceUri();

        public string LocalName => sqName.getLocalPart();

        public string ClarkName => sqName.getClarkName();

        public string EQName => sqName.getEQName();

        public StructuredQName GetStructuredQName() => sqName;

        public override bool Equals(object other) => other is QName q && sqName.Equals(q.sqName);

        public override int GetHashCode() => sqName.GetHashCode();

        /// <summary>The lexical form, <c>prefix:local</c> or <c>local</c>.</summary>
        public override string ToString() => sqName.getDisplayName();
    }
}
