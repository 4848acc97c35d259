namespace Saxon.Hej.tree.linked
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A comment node of the linked tree.</summary>
    public class CommentImpl : NodeImpl
    {
        /// <summary>
        /// Not readonly: replaceStringValue swaps the content in place.
        /// </summary>
        private UnicodeString content;

        public CommentImpl(UnicodeString content)
        {
            this.content = content;
        }

        public override void replaceStringValue(UnicodeString stringValue)
        {
            content = stringValue;
        }

        public override int getNodeKind() => Type.COMMENT;

        public override UnicodeString getUnicodeStringValue() => content;

        /// <summary>
        /// The typed value of a comment is an xs:string, not untypedAtomic.
        /// </summary>
        public override SchemaType getSchemaType() => BuiltInAtomicType.STRING;
    }
}
