namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:unparsed-text-available($href, $encoding?): whether fn:unparsed-text with the same arguments would succeed.</summary>
    public class UnparsedTextAvailable : UnparsedTextFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // An empty $href gives false without any attempt to read.
            if (arguments[0].head() == null)
            {
                return BooleanValue.FALSE;
            }
            // Availability is tested by reading the text; any XPathException becomes false, and
            // other exception types propagate.
            try
            {
                readText(context, arguments);
                return BooleanValue.TRUE;
            }
            catch (XPathException)
            {
                return BooleanValue.FALSE;
            }
        }
    }
}
