namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// Stands in for an expression that failed to compile, where the error is to be raised only if
    /// the expression is actually evaluated.
    /// </summary>
    public class ErrorExpression : Expression
    {
        private readonly XmlProcessingError exception;

        public ErrorExpression(XmlProcessingError exception)
        {
            this.exception = exception;
        }

        public XmlProcessingError getException() => exception;

        public override string getExpressionName() => "error";

        /// <summary>Export the error: its message and code (an EQName).</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] { ("message", exception.getMessage()), ("code", exception.getErrorCodeQName()?.getEQName()) });

        public override bool isVacuousExpression() => true;

        public override ItemType getItemType() => AnyItemType.getInstance();

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        /// <summary>Raise the deferred error, at this expression's location unless it has one.</summary>
        public override Item evaluateItem(XPathContext context)
        {
            XPathException err = XPathException.fromXmlProcessingError(exception);
            err.maybeSetLocation(getLocation());
            err.maybeSetContext(context);
            throw err;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            evaluateItem(context);
            return null;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ErrorExpression e2 = new ErrorExpression(exception);
            ExpressionTool.copyLocationInfo(this, e2);
            return e2;
        }
    }
}
