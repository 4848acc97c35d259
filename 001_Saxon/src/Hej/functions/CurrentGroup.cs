namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>current-group(): the group being processed by the innermost xsl:for-each-group, called through a CurrentGroupCall.</summary>
    public class CurrentGroup : SystemFunction
    {
        public override Expression makeFunctionCall(params Expression[] arguments) => new CurrentGroupCall();

        public override Sequence call(XPathContext context, Sequence[] arguments) => new LazySequence(new CurrentGroupCall().iterate(context));
    }
}
