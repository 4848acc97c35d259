namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:stream-available($uri): whether xsl:source-document would read the document streamed. Streaming needs a licensed
    /// edition, so without one nothing streams and the answer is false; with one, whether the document is available.
    /// </summary>
    public class StreamAvailable : DocAvailable
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) =>
            BooleanValue.get(context.getConfiguration().isLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT)
                && ((BooleanValue)base.call(context, arguments)).getBooleanValue());
    }
}
