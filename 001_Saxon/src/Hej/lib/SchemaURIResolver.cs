namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform;

    /// <summary>Locates the schema documents for an xs:import, xs:include or xsi:schemaLocation reference.</summary>
    public interface SchemaURIResolver
    {
        /// <summary>The configuration whose resolvers and settings the resolver is to use.</summary>
        void setConfiguration(Configuration config);

        /// <summary>
        /// The schema documents for a target namespace (null for no namespace) and location hints
        /// (possibly none), relative to the base URI; null, or an array holding just null, to decline.
        /// </summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">if a document cannot be located</exception>
        Source[] resolve(string targetNamespace, string baseURI, string[] locations);
    }
}
