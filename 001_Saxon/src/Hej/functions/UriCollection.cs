namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:uri-collection($uri?): the URIs of the resources in the collection (see <see cref="CollectionFn"/>).</summary>
    public class UriCollection : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> result = new List<Item>();
            // Collection lookup is shared with fn:collection; each resource URI becomes an
            // xs:anyURI, in the order returned.
            foreach (string uri in CollectionFn.findCollection(this, context, arguments).getResourceURIs(context))
            {
                result.Add(new AnyURIValue(uri));
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
