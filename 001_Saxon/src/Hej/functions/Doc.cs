namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:doc($uri): the document at the URI, resolved against the static base URI; the same document for the same URI throughout an execution.</summary>
    public class Doc : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item uri = arguments[0].head();
            if (uri == null)
            {
                return EmptySequence.getInstance();
            }
            if (uri.getStringValue().Contains('#'))
            {
                throw new XPathException("The URI passed to doc() must not contain a fragment identifier", "FODC0005", context);
            }
            return DocumentFn.makeDoc(uri.getStringValue(), getStaticBaseUriString(), getRetainedStaticContext()?.getPackageData(),
                context.getConfiguration().getParseOptions(), context, null, false);
        }
    }
}
