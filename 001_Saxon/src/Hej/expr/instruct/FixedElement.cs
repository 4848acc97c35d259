namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>An element constructor whose name is known statically: a literal result element, or xsl:element with a fixed name.</summary>
    public class FixedElement : ElementCreator
    {
        private readonly NodeName elementName;
        private readonly NamespaceMap namespaceBindings;

        /// <summary>An element of the given name, declaring the given namespaces, with the content given.</summary>
        public FixedElement(NodeName elementName, NamespaceMap namespaceBindings, bool inheritNamespaces, Expression content) : base(content)
        {
            this.elementName = elementName;
            // A null map becomes the empty map, so outputNamespaceNodes always has bindings to
            // emit.
            this.namespaceBindings = namespaceBindings ?? NamespaceMap.emptyMap();
            // The inherited flag decides whether these bindings pass to child elements. It is
            // exported as flag "i".
            bequeathNamespacesToChildren = inheritNamespaces;
        }

        public override string getExpressionName() => "elem";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) => exportElement(@out, new (string, string)[] {
            ("name", elementName.getStructuredQName().getEQName()), ("prefix", elementName.getPrefix()),
            ("nsmap", Saxon.Hej.trace.ExpressionPresenter.getNamespacesAsString(namespaceBindings, true)), ("flags", bequeathNamespacesToChildren ? "i" : ""),
            ("validation", getValidationAction().ToString()), ("type", getSchemaType()?.getEQName())},
            (null, getContentExpression()));

        public override string getStreamerName() => "ElementCreator";

        public NodeName getFixedElementName() => elementName;

        /// <summary>
        /// Neither the context nor copiedNode matter: every evaluation yields the same name.
        /// </summary>
        public override NodeName getElementName(XPathContext context, NodeInfo copiedNode) => elementName;

        public override void outputNamespaceNodes(Outputter output, NodeName nameCode, NodeInfo copiedNode)
        {
            // The statically known bindings are emitted as they stand, whatever nameCode and
            // copiedNode are.
            output.namespaces(namespaceBindings, ReceiverOption.NONE);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy shares the same name and namespace map objects. Only the content is copied
            // with rebindings.
            FixedElement e = new FixedElement(elementName, namespaceBindings, bequeathNamespacesToChildren, getContentExpression().copy(rebindings));
            copyPropertiesTo(e);
            return e;
        }
    }
}
