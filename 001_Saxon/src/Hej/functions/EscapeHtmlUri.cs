namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:escape-html-uri: percent-encodes every character outside printable ASCII (x20 to x7E).</summary>
    public class EscapeHtmlUri : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return StringValue.makeStringValue(EncodeForUri.escape(stringArg(arguments[0]), c => c >= 0x20 && c <= 0x7E));
        }
    }
}
