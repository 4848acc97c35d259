namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:doc-available($uri): whether fn:doc would return a document for the URI; the answer stays the same for the execution.</summary>
    public class DocAvailable : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item uri = arguments[0].head();
            return BooleanValue.get(uri != null && !uri.getStringValue().Contains('#')
                && DocumentFn.makeDoc(uri.getStringValue(), getStaticBaseUriString(), getRetainedStaticContext()?.getPackageData(),
                    Doc.parseOptions(this, arguments, context), context, null, true) != null);
        }
    }
}
