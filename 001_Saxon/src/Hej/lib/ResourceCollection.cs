namespace Saxon.Hej.lib
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;

    /// <summary>A collection of resources, as the collection functions return it.</summary>
    public interface ResourceCollection
    {
        string getCollectionURI();

        /// <summary>The absolute URIs of the resources in the collection.</summary>
        IEnumerable<string> getResourceURIs(XPathContext context);
    }
}
