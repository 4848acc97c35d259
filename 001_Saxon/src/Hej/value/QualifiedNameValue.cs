namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>The base of xs:QName and xs:NOTATION values: an expanded name with the prefix it was written with.</summary>
    public abstract class QualifiedNameValue : AtomicValue
    {
        protected StructuredQName qName;

        public StructuredQName getStructuredQName() => qName;

        public string getPrefix() => qName.getPrefix();

        public NamespaceUri getNamespaceURI() => qName.getNamespaceUri();

        public string getLocalName() => qName.getLocalPart();

        /// <summary>The lexical QName, prefix:local (or local when there is no prefix).</summary>
        public override UnicodeString getUnicodeStringValue() => StringView.tidy(qName.getDisplayName());

        /// <summary>Equal when the namespace URIs and local names are equal; the prefix does not count.</summary>
        public override bool Equals(object other) => other is QualifiedNameValue q && q.GetType() == GetType() && qName.Equals(q.qName);

        public override int GetHashCode() => qName.GetHashCode();
    }
}
