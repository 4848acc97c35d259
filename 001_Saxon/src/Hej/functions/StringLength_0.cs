namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:string-length with no argument: the length in code points of the string value of the context item.</summary>
    public class StringLength_0 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) => Int64Value.makeIntegerValue(contextString(context).length());
    }
}
