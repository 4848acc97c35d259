namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>An xs:QName value.</summary>
    public class QNameValue : QualifiedNameValue
    {
        public QNameValue(string prefix, NamespaceUri uri, string localName) : this(new StructuredQName(prefix, uri, localName), BuiltInAtomicType.QNAME) { }

        /// <summary>A QName from its parts; if validate is set, the prefix and local name must be NCNames and a prefix needs a namespace (FORG0001 otherwise).</summary>
        public QNameValue(string prefix, NamespaceUri uri, string localName, AtomicType typeLabel, bool validate)
        {
            // When validate is false nothing is checked, but a null uri is still stored as
            // NamespaceUri.NULL.
            if (validate)
            {
                if (!NameChecker.isValidNCName(localName))
                {
                    throw new XPathException("Malformed local name in QName: '" + localName + "'", "FORG0001");
                }
                // An empty prefix means no prefix, so it skips the NCName check.
                if (prefix.Length != 0 && !NameChecker.isValidNCName(prefix))
                {
                    throw new XPathException("Malformed prefix in QName: '" + prefix + "'", "FORG0001");
                }
                // A prefix needs a namespace. A name with no prefix and no namespace is allowed.
                if (prefix.Length != 0 && (uri == null || uri.Equals(NamespaceUri.NULL)))
                {
                    throw new XPathException("QName has a prefix but no namespace URI", "FORG0001");
                }
            }
            // A null uri is stored as NamespaceUri.NULL, so qName never holds a null namespace.
            qName = new StructuredQName(prefix, uri ?? NamespaceUri.NULL, localName);
            this.typeLabel = typeLabel;
        }

        public QNameValue(StructuredQName qName, AtomicType typeLabel)
        {
            this.qName = qName;
            this.typeLabel = typeLabel;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.QNAME;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new QNameValue(qName, typeLabel);
    }
}
