namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A property of the error being handled by a catch clause, which the clause's variables ($err:code,
    /// $err:description, $err:value, $err:module, $err:line-number, $err:column-number, $err:additional) are bound to.
    /// </summary>
    public class DynamicErrorInfo : Expression
    {
        private readonly string field;

        /// <summary>The property named by the local part of the variable: "code", "description", and so on.</summary>
        public DynamicErrorInfo(string field)
        {
            this.field = field;
        }

        public override string getExpressionName() => "errorInfo";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("field", field)});

        /// <summary>
        /// "value", "additional" and unknown fields may hold any items, hence the most general
        /// type.
        /// </summary>
        public override ItemType getItemType() => field switch
        {
            "code" => BuiltInAtomicType.QNAME,
            "description" or "module" => BuiltInAtomicType.STRING,
            "line-number" or "column-number" => BuiltInAtomicType.INTEGER,
            _ => AnyItemType.INSTANCE
        };

        /// <summary>
        /// Everything except code and the possibly multi-item fields can be empty when the
        /// information is unknown, so at most one.
        /// </summary>
        protected internal override int computeCardinality() => field switch
        {
            "code" => StaticProperty.EXACTLY_ONE,
            "value" or "additional" => StaticProperty.ALLOWS_ZERO_OR_MORE,
            _ => StaticProperty.ALLOWS_ZERO_OR_ONE
        };

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_RUNTIME_ENVIRONMENT;

        public override SequenceIterator iterate(XPathContext context)
        {
            // Only evaluated while a catch clause is handling an error, because err is used
            // without a null check.
            XPathException err = context.getCurrentException();
            s9api.Location loc = err.getLocator();
            switch (field)
            {
                case "code":
                    // An error without a code reports err:FOER0000, so "code" never yields an
                    // empty sequence, matching EXACTLY_ONE.
                    return new QNameValue(err.getErrorCodeQName() ?? new StructuredQName("err", NamespaceUri.of(lib.NamespaceConstant.ERR), "FOER0000"), BuiltInAtomicType.QNAME).iterate();
                case "description":
                    return new StringValue(err.Message).iterate();
                case "value":
                    return err.getErrorObject()?.iterate() ?? EmptySequence.getInstance().iterate();
                case "module":
                    return loc?.getSystemId() == null ? EmptySequence.getInstance().iterate() : new StringValue(loc.getSystemId()).iterate();
                case "line-number":
                    // A missing locator or a negative line or column number means unknown, and it
                    // yields an empty sequence.
                    return loc == null || loc.getLineNumber() < 0 ? EmptySequence.getInstance().iterate() : new Int64Value(loc.getLineNumber()).iterate();
                case "column-number":
                    return loc == null || loc.getColumnNumber() < 0 ? EmptySequence.getInstance().iterate() : new Int64Value(loc.getColumnNumber()).iterate();
                default:
                    // Any other field, "additional" among them, yields the empty sequence.
                    return EmptySequence.getInstance().iterate();
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            DynamicErrorInfo d = new DynamicErrorInfo(field);
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }
    }
}
