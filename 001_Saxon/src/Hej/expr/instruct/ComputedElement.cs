namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>xsl:element whose name (and possibly namespace) is computed at run time.</summary>
    public class ComputedElement : ElementCreator
    {
        private readonly Operand nameOp;
        private readonly Operand namespaceOp;

        /// <summary>An element constructor; namespace is null if the name's prefix is resolved against the in-scope namespaces.</summary>
        public ComputedElement(Expression elementName, Expression @namespace, bool inheritNamespaces, Expression content) : base(content)
        {
            nameOp = new Operand(this, elementName, OperandRole.SINGLE_ATOMIC);
            namespaceOp = @namespace == null ? null : new Operand(this, @namespace, OperandRole.SINGLE_ATOMIC);
            // When false, children of the new element do not inherit its namespaces; the
            // constructor stores this flag.
            bequeathNamespacesToChildren = inheritNamespaces;
        }

        public override string getExpressionName() => "compElem";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("flags", bequeathNamespacesToChildren ? "i" : ""), ("validation", getValidationAction().ToString()),
                ("type", getSchemaType()?.getEQName())}, ("name", getNameExp()), ("namespace", getNamespaceExp()), ("content", getContentExpression()));

        public override string getStreamerName() => "ElementCreator";

        public Expression getNameExp() => nameOp.getChildExpression();

        public Expression getNamespaceExp() => namespaceOp?.getChildExpression();

        public override IEnumerable<Operand> operands() =>
            namespaceOp == null ? operandList(contentOp, nameOp) : operandList(contentOp, nameOp, namespaceOp);

        /// <summary>
        /// useDefault is true because an unprefixed element name takes the default namespace of the
        /// static context.
        /// </summary>
        public override NodeName getElementName(XPathContext context, NodeInfo copiedNode) =>
            makeNodeName(getNameExp(), getNamespaceExp(), true, context, this, "XTDE0820", "XTDE0830");

        public override void outputNamespaceNodes(Outputter output, NodeName nameCode, NodeInfo copiedNode)
        {
            // A no-namespace element gets no namespace node here; only a non-empty namespace is
            // declared.
            if (!nameCode.getNamespaceUri().isEmpty())
            {
                output.@namespace(nameCode.getPrefix(), nameCode.getNamespaceUri(), ReceiverOption.NONE);
            }
        }

        /// <summary>
        /// The name of a node constructed with a computed name: the QName value the name expression gives
        /// (as XQuery allows), or the lexical QName it gives, in the namespace the namespace expression gives, or else the namespace its prefix
        /// (or, if useDefault, no prefix) is bound to in the instruction's static context.
        /// </summary>
        public static NodeName makeNodeName(Expression nameExp, Expression namespaceExp, bool useDefault, XPathContext context,
            Expression instr, string invalidNameCode, string unboundPrefixCode)
        {
            Item item = nameExp.evaluateItem(context);
            // A QName value supplies its own namespace, so the namespace expression is not
            // evaluated and no prefix is looked up.
            if (item is value.QNameValue qName)
            {
                return new FingerprintedQName(qName.getStructuredQName());
            }
            // An empty result is treated as the zero-length string, and surrounding whitespace is
            // ignored.
            string lexical = item?.getStringValue().Trim() ?? "";
            string[] parts;
            try
            {
                // The name is split into prefix and local part; a malformed name raises
                // invalidNameCode rather than the QName exception.
                parts = NameChecker.getQNameParts(lexical);
            }
            catch (QNameException)
            {
                throw new XPathException("Invalid node name " + Err.wrap(lexical), invalidNameCode, instr.getLocation());
            }
            string prefix = parts[0];
            NamespaceUri uri;
            if (namespaceExp != null)
            {
                // With an explicit namespace, the lexical prefix is kept as given and is not
                // checked against the in-scope namespaces.
                uri = NamespaceUri.of(namespaceExp.evaluateAsString(context).ToString());
                // A no-namespace name cannot have a prefix, so "p:a" with an empty namespace
                // becomes plain "a".
                if (uri.isEmpty())
                {
                    prefix = "";
                }
            }
            else
            {
                NamespaceResolver resolver = instr.getRetainedStaticContext();
                // Without a retained static context, only an unprefixed name resolves (to no
                // namespace); any prefix is then reported as undeclared.
                uri = resolver == null ? (prefix.Length == 0 ? NamespaceUri.NULL : null) : resolver.getURIForPrefix(prefix, useDefault);
                if (uri == null)
                {
                    throw new XPathException("Namespace prefix " + Err.wrap(prefix) + " has not been declared", unboundPrefixCode, instr.getLocation());
                }
            }
            return new FingerprintedQName(prefix, uri, parts[1]);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ComputedElement e = new ComputedElement(getNameExp().copy(rebindings), getNamespaceExp()?.copy(rebindings),
                bequeathNamespacesToChildren, getContentExpression().copy(rebindings));
            // The remaining settings, such as validation and schema type, are copied by
            // copyPropertiesTo.
            copyPropertiesTo(e);
            return e;
        }
    }
}
