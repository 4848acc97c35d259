using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:QName value.</summary>
    public class QNameValue : QualifiedNameValue
    {
        public QNameValue(string prefix, NamespaceUri uri, string localName) : this(new StructuredQName(prefix, uri, localName), BuiltInAtomicType.QNAME) { }

        public QNameValue(StructuredQName qName, AtomicType typeLabel)
        {
            this.qName = qName;
            this.typeLabel = typeLabel;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.QNAME;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new QNameValue(qName, typeLabel);
    }
}
