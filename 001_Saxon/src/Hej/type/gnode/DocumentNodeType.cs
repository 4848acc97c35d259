namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// The type <c>document-node(E)</c>: document nodes whose children are exactly one element,
    /// matching E, and any number of comments and processing instructions.
    /// </summary>
    public class DocumentNodeType : XNodeType
    {
        private readonly XNodeType elementType;

        public DocumentNodeType(XNodeType elementType)
        {
            this.elementType = elementType;
        }

        public override UType getUType() => UType.DOCUMENT;

        public override bool matches(Item item)
        {
            if (!(item is NodeInfo node) || node.getNodeKind() != Type.DOCUMENT)
            {
                return false;
            }
            bool found = false;
            foreach (NodeInfo child in node.children())
            {
                int kind = child.getNodeKind();
                if (kind == Type.TEXT || (kind == Type.ELEMENT && (found || !elementType.matches(child))))
                {
                    return false;
                }
                found |= kind == Type.ELEMENT;
            }
            return found;
        }

        public override int getPrimitiveType() => Type.DOCUMENT;

        /// <summary>The priority of the element test inside.</summary>
        public override double getDefaultPriority() => elementType.getDefaultPriority();

        public override string getBasicAlphaCode() => "ND";

        public override string ToString() => "document-node(" + elementType + ")";
    }
}
