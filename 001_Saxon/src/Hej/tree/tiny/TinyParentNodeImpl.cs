namespace Saxon.Hej.tree.tiny
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A node of a tiny tree that can have children: a document or an element.</summary>
    public abstract class TinyParentNodeImpl : TinyNodeImpl
    {
        protected TinyParentNodeImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        public override bool hasChildNodes() => tree.getFirstChildNr(nodeNr) >= 0;

        /// <summary>The concatenated text of the descendant text nodes.</summary>
        public override UnicodeString getUnicodeStringValue()
        {
            int end = tree.getEndOfSubtree(nodeNr);
            System.Text.StringBuilder sb = null;
            int first = -1;
            // Every text node in the subtree is found by a scan of the contiguous node numbers.
            for (int k = nodeNr + 1; k < end; k++)
            {
                if (tree.nodeKind[k] == Type.TEXT)
                {
                    // A single text node is returned straight from the buffer. A builder is made
                    // only when a second one appears, and the first is copied into it then.
                    if (first < 0)
                    {
                        first = k;
                    }
                    else
                    {
                        sb ??= new System.Text.StringBuilder().Append(tree.charBuffer, tree.alpha[first], tree.beta[first]);
                        sb.Append(tree.charBuffer, tree.alpha[k], tree.beta[k]);
                    }
                }
            }
            if (first < 0)
            {
                // A node with no text descendants has the empty string as its value.
                return EmptyUnicodeString.getInstance();
            }
            return sb == null ? tree.getBufferContent(tree.charBuffer, first) : StringView.tidy(sb.ToString());
        }

        /// <summary>
        /// A node without an annotation counts as untyped.
        /// </summary>
        public override SchemaType getSchemaType() => tree.getNodeType(nodeNr) ?? Untyped.INSTANCE;
    }
}
