namespace Saxon.Hej.tree.tiny
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A text node of a tiny tree; its content is held in the tree's character buffer.</summary>
    public sealed class TinyTextImpl : TinyNodeImpl
    {
        public TinyTextImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        public override UnicodeString getUnicodeStringValue() => tree.getBufferContent(tree.charBuffer, nodeNr);

        public override SchemaType getSchemaType() => BuiltInAtomicType.UNTYPED_ATOMIC;
    }
}
