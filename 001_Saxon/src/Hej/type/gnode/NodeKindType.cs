namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>A kind test such as <c>element()</c> or <c>text()</c>: matches every node of one kind.</summary>
    public sealed class NodeKindType : XNodeType
    {
        /// <summary>
        /// Each instance holds its kind, UType, alpha code and content type. Attribute content is
        /// anySimpleType, text content is untypedAtomic, and comment, processing-instruction and
        /// namespace content is string.
        /// </summary>
        public static readonly NodeKindType DOCUMENT = new NodeKindType(Type.DOCUMENT, UType.DOCUMENT, "ND", AnyType.INSTANCE);
        public static readonly NodeKindType ELEMENT = new NodeKindType(Type.ELEMENT, UType.ELEMENT, "NE", AnyType.INSTANCE);
        public static readonly NodeKindType ATTRIBUTE = new NodeKindType(Type.ATTRIBUTE, UType.ATTRIBUTE, "NA", AnySimpleType.INSTANCE);
        public static readonly NodeKindType TEXT = new NodeKindType(Type.TEXT, UType.TEXT, "NT", BuiltInAtomicType.UNTYPED_ATOMIC);
        public static readonly NodeKindType COMMENT = new NodeKindType(Type.COMMENT, UType.COMMENT, "NC", BuiltInAtomicType.STRING);
        public static readonly NodeKindType PROCESSING_INSTRUCTION = new NodeKindType(Type.PROCESSING_INSTRUCTION, UType.PI, "NP", BuiltInAtomicType.STRING);
        public static readonly NodeKindType NAMESPACE = new NodeKindType(Type.NAMESPACE, UType.NAMESPACE, "NN", BuiltInAtomicType.STRING);

        private readonly int kind;
        private readonly UType uType;
        private readonly string alphaCode;
        private readonly SchemaType contentType;

        /// <summary>
        /// Private, so only these seven instances exist and reference equality (as in
        /// TypeHierarchy.relationship) identifies a kind test.
        /// </summary>
        private NodeKindType(int kind, UType uType, string alphaCode, SchemaType contentType)
        {
            this.kind = kind;
            this.uType = uType;
            this.alphaCode = alphaCode;
            this.contentType = contentType;
        }

        /// <summary>The kind test for a node kind, given as a constant of <c>Saxon.Hej.type.Type</c>.</summary>
        public static NodeKindType of(int kind)
        {
            // Unknown kinds throw here, whereas describe falls back to "node".
            switch (kind)
            {
                case Type.DOCUMENT: return DOCUMENT;
                case Type.ELEMENT: return ELEMENT;
                case Type.ATTRIBUTE: return ATTRIBUTE;
                case Type.TEXT: return TEXT;
                case Type.COMMENT: return COMMENT;
                case Type.PROCESSING_INSTRUCTION: return PROCESSING_INSTRUCTION;
                case Type.NAMESPACE: return NAMESPACE;
                default: throw new System.ArgumentException("Unknown node kind " + kind);
            }
        }

        /// <summary>The name of a node kind as used in messages ("element", "processing-instruction", ...).</summary>
        public static string describe(int kind)
        {
            switch (kind)
            {
                case Type.DOCUMENT: return "document";
                case Type.ELEMENT: return "element";
                case Type.ATTRIBUTE: return "attribute";
                case Type.TEXT: return "text";
                case Type.COMMENT: return "comment";
                case Type.PROCESSING_INSTRUCTION: return "processing-instruction";
                case Type.NAMESPACE: return "namespace";
                default: return "node";
            }
        }

        public override UType getUType() => uType;

        /// <summary>
        /// The item must be a NodeInfo whose getNodeKind equals this kind.
        /// </summary>
        public override bool matches(Item item) => item is NodeInfo node && node.getNodeKind() == kind;

        /// <summary>
        /// The primitive type is the node-kind constant itself.
        /// </summary>
        public override int getPrimitiveType() => kind;

        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => alphaCode;

        public override SchemaType getContentType() => contentType;

        /// <summary>
        /// Document and namespace kinds use hyphenated test names; the others use describe plus
        /// "()", for example "processing-instruction()".
        /// </summary>
        public override string ToString() => kind == Type.DOCUMENT ? "document-node()" : kind == Type.NAMESPACE ? "namespace-node()" : describe(kind) + "()";
    }
}
