namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform.stream;

    /// <summary>Locates the source text of the library modules an XQuery "import module" names.</summary>
    public interface ModuleURIResolver
    {
        /// <summary>
        /// The module sources for a module namespace and its location hints (possibly none), relative to the
        /// base URI of the importing module; null to decline.
        /// </summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">if a module cannot be located</exception>
        StreamSource[] resolve(string moduleURI, string baseURI, string[] locations);
    }
}
