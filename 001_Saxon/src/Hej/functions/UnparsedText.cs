namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:unparsed-text($href, $encoding?): the text of the resource as a string; empty for an empty href.</summary>
    public class UnparsedText : UnparsedTextFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return arguments[0].head() == null ? EmptySequence.getInstance() : new StringValue(readText(context, arguments));
        }
    }
}
