namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:static-base-uri: the static base URI of the call as an xs:anyURI; empty if it is absent.</summary>
    public class StaticBaseUri : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string uri = getRetainedStaticContext()?.getStaticBaseUriString();
            return uri == null ? EmptySequence.getInstance() : new AnyURIValue(uri);
        }
    }
}
