namespace Saxon.Hej.tree.tiny
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A comment node of a tiny tree.</summary>
    public sealed class TinyCommentImpl : TinyNodeImpl
    {
        public TinyCommentImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        /// <summary>
        /// The text is read from commentBuffer, using the start and length stored for this node.
        /// </summary>
        public override UnicodeString getUnicodeStringValue() => tree.getBufferContent(tree.commentBuffer, nodeNr);

        public override SchemaType getSchemaType() => BuiltInAtomicType.STRING;
    }
}
