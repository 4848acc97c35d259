namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;

    /// <summary>xsl:attribute whose name is known statically.</summary>
    public class FixedAttribute : AttributeCreator
    {
        private readonly NodeName attributeName;

        public FixedAttribute(NodeName attributeName, Expression select) : base(select)
        {
            this.attributeName = attributeName;
        }

        public override string getExpressionName() => "att";

        /// <summary>
        /// The prefix is exported next to the EQName, which holds only URI and local name, so the
        /// output prefix survives.
        /// </summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) => exportElement(@out,
            new (string, string)[] {("name", attributeName.getStructuredQName().getEQName()), ("prefix", attributeName.getPrefix())}, (null, getSelect()));

        public override string getStreamerName() => "SimpleNodeConstructor";

        public NodeName getAttributeName() => attributeName;

        public int getAttributeFingerprint() => attributeName.getFingerprint();

        /// <summary>
        /// The name is fixed at compile time, so the context is ignored and no name evaluation
        /// error can arise.
        /// </summary>
        public override NodeName evaluateNodeName(XPathContext context) => attributeName;

        public override Expression copy(RebindingMap rebindings)
        {
            FixedAttribute a = new FixedAttribute(attributeName, getSelect().copy(rebindings));
            // The constructor sets only name and select, so validation and options must be carried
            // over here.
            a.setValidationAction(getValidationAction(), getSchemaType());
            a.setOptions(getOptions());
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
