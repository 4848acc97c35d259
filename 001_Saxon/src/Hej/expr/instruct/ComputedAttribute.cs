namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>xsl:attribute whose name (and possibly namespace) is computed at run time.</summary>
    public class ComputedAttribute : AttributeCreator
    {
        private readonly Operand nameOp;
        private readonly Operand namespaceOp;

        /// <summary>An attribute constructor; namespace is null if the name's prefix is resolved against the in-scope namespaces.</summary>
        public ComputedAttribute(Expression attributeName, Expression @namespace, Expression select) : base(select)
        {
            nameOp = new Operand(this, attributeName, OperandRole.SINGLE_ATOMIC);
            namespaceOp = @namespace == null ? null : new Operand(this, @namespace, OperandRole.SINGLE_ATOMIC);
        }

        public override string getExpressionName() => "compAtt";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {}, ("name", getNameExp()), ("namespace", getNamespaceExp()), ("select", getSelect()));

        public override string getStreamerName() => "SimpleNodeConstructor";

        public Expression getNameExp() => nameOp.getChildExpression();

        public Expression getNamespaceExp() => namespaceOp?.getChildExpression();

        public override IEnumerable<Operand> operands() =>
            namespaceOp == null ? operandList(selectOp, nameOp) : operandList(selectOp, nameOp, namespaceOp);

        public override NodeName evaluateNodeName(XPathContext context)
        {
            // useDefault is false because an unprefixed attribute name never takes the default
            // namespace.
            NodeName name = ComputedElement.makeNodeName(getNameExp(), getNamespaceExp(), false, context, this, "XTDE0850", "XTDE0860");
            // Only the unprefixed name is rejected here; a prefixed name with local part xmlns
            // gets past this check.
            if (name.getLocalPart() == "xmlns" && name.getPrefix().Length == 0)
            {
                throw new XPathException("An attribute cannot be named xmlns", "XTDE0855", getLocation());
            }
            // An unprefixed attribute name is always in no namespace, so a non-empty namespace
            // needs a prefix. "ns0" is supplied, so a name "a" given a namespace becomes ns0:a.
            if (name.getPrefix().Length == 0 && !name.getNamespaceUri().isEmpty())
            {
                return new FingerprintedQName("ns0", name.getNamespaceUri(), name.getLocalPart());
            }
            return name;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ComputedAttribute a = new ComputedAttribute(getNameExp().copy(rebindings), getNamespaceExp()?.copy(rebindings), getSelect().copy(rebindings));
            // The constructor does not take the validation action, schema type or options, so they
            // are copied separately.
            a.setValidationAction(getValidationAction(), getSchemaType());
            a.setOptions(getOptions());
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
