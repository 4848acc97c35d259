namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:default-collation: the URI of the default collation of the call's static context (codepoint if none is set).</summary>
    public class DefaultCollation : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return new StringValue(getRetainedStaticContext()?.getDefaultCollationName() ?? NamespaceConstant.CODEPOINT_COLLATION_URI);
        }
    }
}
