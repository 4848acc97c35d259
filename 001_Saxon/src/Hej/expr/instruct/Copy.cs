namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// xsl:copy: a shallow copy of the context item (or of the item selected). A document or
    /// element copy gets its content from the sequence constructor, evaluated with the copied
    /// item as context item; other items are copied whole, and the content is not evaluated.
    /// </summary>
    public class Copy : ElementCreator
    {
        private readonly Operand selectOp;
        private readonly bool copyNamespaces;

        /// <summary>A copy of the item selected (or of the context item if select is null).</summary>
        public Copy(Expression select, bool copyNamespaces, bool inheritNamespaces, Expression content) : base(content)
        {
            selectOp = select == null ? null : new Operand(this, select, OperandRole.NAVIGATE);
            this.copyNamespaces = copyNamespaces;
            bequeathNamespacesToChildren = inheritNamespaces;
        }

        public override string getExpressionName() => "copy";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("flags", (copyNamespaces ? "c" : "") + (bequeathNamespacesToChildren ? "i" : "")),
                ("validation", getValidationAction().ToString()), ("type", getSchemaType()?.getEQName())}, ("select", getSelect()), ("content", getContentExpression()));

        public override string getStreamerName() => "Copy";

        public Expression getSelect() => selectOp?.getChildExpression();

        /// <summary>True if the element copy keeps all the in-scope namespaces of the original (copy-namespaces="yes").</summary>
        public bool isCopyNamespaces() => copyNamespaces;

        public override IEnumerable<Operand> operands() => selectOp == null ? operandList(contentOp) : operandList(selectOp, contentOp);

        /// <summary>
        /// Without a select expression, the context item's type is not known here, so any item is
        /// assumed.
        /// </summary>
        public override ItemType getItemType() => getSelect()?.getItemType() ?? AnyItemType.getInstance();

        /// <summary>
        /// At most one item: the copy of a single item, or nothing when the select is empty.
        /// </summary>
        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_ONE;

        public override NodeName getElementName(XPathContext context, NodeInfo copiedNode) => NameOfNode.makeName(copiedNode);

        public override void outputNamespaceNodes(Outputter output, NodeName nameCode, NodeInfo copiedNode)
        {
            if (copyNamespaces)
            {
                output.namespaces(copiedNode.getAllNamespaces(), ReceiverOption.NONE);
            }
        }

        public override void process(Outputter output, XPathContext context)
        {
            Item item;
            XPathContext c2 = context;
            // With no select, a missing context item is an error; with a select, an empty result
            // just produces nothing.
            if (selectOp == null)
            {
                item = context.getContextItem();
                if (item == null)
                {
                    throw new XPathException("There is no context item for xsl:copy", "XTTE0945", getLocation());
                }
            }
            else
            {
                item = getSelect().evaluateItem(context);
                if (item == null)
                {
                    return;
                }
                // The content must see the selected item as context item, so a minor context
                // focused on that one item is made. Without a select, the caller's context already
                // has it.
                XPathContextMinor m = context.newMinorContext();
                m.setCurrentIterator(new ManualIterator(item));
                c2 = m;
            }
            // Anything other than an element or document is copied whole, and the content
            // expression is never evaluated for it.
            if (!(item is NodeInfo node) || (node.getNodeKind() != Type.ELEMENT && node.getNodeKind() != Type.DOCUMENT))
            {
                // Only strict, lax or by-type validation re-annotates a copied attribute; preserve
                // and strip fall through to a plain append.
                if (item is NodeInfo a && a.getNodeKind() == Type.ATTRIBUTE && getValidationAction() is lib.Validation.STRICT or lib.Validation.LAX or lib.Validation.BY_TYPE)
                {
                    output.attribute(NameOfNode.makeName(a), (SimpleType)CopyOf.validateAttribute(getRetainedStaticContext().getImportedSchema(), a, getSchemaType() as SimpleType,
                        getValidationAction(), context), a.getStringValue(), getLocation(), ReceiverOption.NONE);
                    return;
                }
                output.append(item, getLocation(), ReceiverOption.ALL_NAMESPACES);
                return;
            }
            // Validation wraps the output. It is given the element's name, or null for a document
            // node.
            output = validating(output, this, getValidationAction(), getSchemaType(),
                node.getNodeKind() == Type.DOCUMENT ? null : getElementName(context, node).getStructuredQName(), node.getBaseURI());
            if (node.getNodeKind() == Type.DOCUMENT)
            {
                output.startDocument(ReceiverOption.NONE);
                getContentExpression().process(output, c2);
                output.endDocument();
                return;
            }
            NodeName name = getElementName(context, node);
            // With inherit-namespaces off, children are told not to inherit the namespaces of this
            // element.
            output.startElement(name, getTypeAnnotation(), getLocation(),
                bequeathNamespacesToChildren ? ReceiverOption.NONE : ReceiverOption.DISINHERIT_NAMESPACES);
            // Namespace nodes must be written after startElement and before any content.
            outputNamespaceNodes(output, name, node);
            getContentExpression().process(output, c2);
            output.endElement();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Copy c = new Copy(getSelect()?.copy(rebindings), copyNamespaces, bequeathNamespacesToChildren, getContentExpression().copy(rebindings));
            copyPropertiesTo(c);
            return c;
        }
    }
}
