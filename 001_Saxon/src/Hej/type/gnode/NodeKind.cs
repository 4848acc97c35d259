namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.type;

    /// <summary>The kinds of XML node, as returned by <c>getNodeKind()</c>.</summary>
    public static class NodeKind
    {
        /// <summary>
        /// The values equal the Type constants, so a node kind can be passed straight to
        /// NodeKindType.of or describe.
        /// </summary>
        public const int DOCUMENT = Type.DOCUMENT;
        public const int ELEMENT = Type.ELEMENT;
        public const int ATTRIBUTE = Type.ATTRIBUTE;
        public const int TEXT = Type.TEXT;
        public const int COMMENT = Type.COMMENT;
        public const int PROCESSING_INSTRUCTION = Type.PROCESSING_INSTRUCTION;
        public const int NAMESPACE = Type.NAMESPACE;
    }
}
