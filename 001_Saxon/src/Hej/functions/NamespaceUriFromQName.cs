namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:namespace-uri-from-QName: the namespace URI of a QName as an xs:anyURI (zero-length if none).</summary>
    public class NamespaceUriFromQName : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is QualifiedNameValue q))
            {
                return EmptySequence.getInstance();
            }
            return new AnyURIValue(q.getNamespaceURI().ToString());
        }
    }
}
