namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>The base of the instructions that construct an element: xsl:element, literal result elements, xsl:copy of an element.</summary>
    public abstract class ElementCreator : ParentNodeConstructor
    {
        protected bool bequeathNamespacesToChildren = true;
        protected bool inheritNamespacesFromParent = true;

        protected ElementCreator(Expression content) : base(content)
        {
        }

        public override ItemType getItemType() => NodeKindType.ELEMENT;

        /// <summary>True if the element's namespaces are inherited by the children (inherit-namespaces="yes").</summary>
        public bool isBequeathNamespacesToChildren() => bequeathNamespacesToChildren;

        /// <summary>The name of the element; copiedNode is the node being copied, for xsl:copy.</summary>
        public abstract NodeName getElementName(XPathContext context, NodeInfo copiedNode);

        /// <summary>Write the namespace nodes the element is to have, after its start tag.</summary>
        public abstract void outputNamespaceNodes(Outputter output, NodeName nameCode, NodeInfo copiedNode);

        /// <summary>What is needed to start the element in a given context: its name and system identifier.</summary>
        public ElementCreationDetails makeElementCreationDetails() => new ElementCreationDetails(this);

        /// <summary>The name and system identifier of an element about to be constructed.</summary>
        public class ElementCreationDetails
        {
            private readonly ElementCreator creator;

            internal ElementCreationDetails(ElementCreator creator)
            {
                this.creator = creator;
            }

            public NodeName getNodeName(XPathContext context) => creator.getElementName(context, null);

            /// <summary>The static base URI of the instruction, which becomes the base URI of the new element.</summary>
            public string getSystemId(XPathContext context) => creator.getStaticBaseURIString();
        }

        public override void process(Outputter output, XPathContext context)
        {
            NodeName name = getElementName(context, null);
            output = validating(output, this, getValidationAction(), getSchemaType(), name.getStructuredQName(), null);
            output.startElement(name, getTypeAnnotation(), getLocation(),
                bequeathNamespacesToChildren ? ReceiverOption.NONE : ReceiverOption.DISINHERIT_NAMESPACES);
            outputNamespaceNodes(output, name, null);
            getContentExpression().process(output, context);
            output.endElement();
        }
    }
}
