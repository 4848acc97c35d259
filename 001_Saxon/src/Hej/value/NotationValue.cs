namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>An xs:NOTATION value (in practice, of a user type derived from xs:NOTATION).</summary>
    public class NotationValue : QualifiedNameValue
    {
        /// <summary>
        /// Labelled with xs:NOTATION itself.
        /// </summary>
        public NotationValue(string prefix, NamespaceUri uri, string localName) : this(new StructuredQName(prefix, uri, localName), BuiltInAtomicType.NOTATION) { }

        public NotationValue(StructuredQName qName, AtomicType typeLabel)
        {
            this.qName = qName;
            this.typeLabel = typeLabel;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.NOTATION;

        /// <summary>
        /// The name is kept and only the type label changes.
        /// </summary>
        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new NotationValue(qName, typeLabel);
    }
}
