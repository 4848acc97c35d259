namespace Saxon.Hej.tree.linked
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A processing instruction node of the linked tree.</summary>
    public class ProcInstImpl : NodeImpl
    {
        private NodeName name;
        private UnicodeString content;

        public ProcInstImpl(string target, UnicodeString content)
        {
            // A processing instruction's target is never in a namespace.
            name = new NoNamespaceName(target);
            this.content = content;
        }

        public override void rename(NodeName newName, bool inheritNamespaces)
        {
            // Only the name changes here, and the namespace flag has no effect.
            name = newName;
        }

        public override void replaceStringValue(UnicodeString stringValue)
        {
            content = stringValue;
        }

        public override int getNodeKind() => Type.PROCESSING_INSTRUCTION;

        public override NodeName getNodeName() => name;

        public override UnicodeString getUnicodeStringValue() => content;

        /// <summary>
        /// The string value of a processing instruction is typed as a string.
        /// </summary>
        public override SchemaType getSchemaType() => BuiltInAtomicType.STRING;
    }
}
