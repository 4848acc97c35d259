namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:iri-to-uri: percent-encodes the characters allowed in an IRI but not in a URI (controls, space, non-ASCII and &lt;&gt;"{}|\^`).</summary>
    public class IriToUri : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return StringValue.makeStringValue(EncodeForUri.escape(stringArg(arguments[0]), c => c > 0x20 && c < 0x7F && "<>\"{}|\\^`".IndexOf((char)c) < 0));
        }
    }
}
