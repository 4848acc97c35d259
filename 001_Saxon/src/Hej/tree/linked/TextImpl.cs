namespace Saxon.Hej.tree.linked
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A text node of the linked tree.</summary>
    public class TextImpl : NodeImpl
    {
        private UnicodeString content;

        public TextImpl(UnicodeString content)
        {
            this.content = content;
        }

        /// <summary>Add characters to the end of the text.</summary>
        public void appendStringValue(UnicodeString chars)
        {
            content = new UnicodeBuilder().accept(content).accept(chars).toUnicodeString();
        }

        public override void replaceStringValue(UnicodeString stringValue)
        {
            content = stringValue;
        }

        /// <summary>The content of the parent element has changed, so it loses its type.</summary>
        public override void removeTypeAnnotation()
        {
            rawParent?.removeTypeAnnotation();
        }

        public override int getNodeKind() => Type.TEXT;

        public override UnicodeString getUnicodeStringValue() => content;

        public override SchemaType getSchemaType() => BuiltInAtomicType.UNTYPED_ATOMIC;
    }
}
