namespace Saxon.Hej.tree.tiny
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A processing instruction node of a tiny tree: its name is the target, its string value the data.</summary>
    public sealed class TinyProcInstImpl : TinyNodeImpl
    {
        public TinyProcInstImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        public override UnicodeString getUnicodeStringValue() => tree.getBufferContent(tree.commentBuffer, nodeNr);

        public override SchemaType getSchemaType() => BuiltInAtomicType.STRING;
    }
}
