namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform;

    /// <summary>
    /// Maps a resource request to a Source. The public API has a ResourceResolver delegate; this is the
    /// engine's interface.
    /// </summary>
    public interface JJ_ResourceResolver
    {
        /// <summary>The Source for the request, or null to let the next resolver (or the default) handle it.</summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">if the resource is known but cannot be supplied</exception>
        Source resolve(JJ_ResourceRequest request);
    }
}
