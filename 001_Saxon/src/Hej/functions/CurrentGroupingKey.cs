namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>current-grouping-key(): the key of the group being processed by the innermost xsl:for-each-group.</summary>
    public class CurrentGroupingKey : SystemFunction
    {
        public override Expression makeFunctionCall(params Expression[] arguments) => new CurrentGroupingKeyCall();

        public override Sequence call(XPathContext context, Sequence[] arguments) => new LazySequence(new CurrentGroupingKeyCall().iterate(context));
    }
}
