namespace Saxon.Api.Support
{
    using System;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.pull;
    using Saxon.Impl.Helpers;

    /// <summary>Turns a resource returned by a user's resolver into a Source that the engine reads.</summary>
    internal static class ResourceToSource
    {
        public static Source convert(IResource resource)
        {
            // ResourceUri may be null; the Source then gets a null system id and any error message
            // shows no name.
            string uri = resource.ResourceUri?.ToString();
            switch (resource)
            {
                case TextResource text:
                    // A byte stream is used when the resource has one; otherwise its text reader
                    // is read.
                    return text.hasStream() ? new StreamSource(text.InputStream, uri) : new StreamSource(text.TextReader, uri);
                case XmlReaderResource xml:
                    PullSource source = new PullSource(new DotNetPullProvider(xml.XmlReader));
                    source.setSystemId(uri);
                    return source;
                default:
                    // Any other resource is accepted only if its item is a node; any other kind of
                    // item is rejected.
                    if (resource.GetXdmItem() is XdmNode node)
                    {
                        return node.Implementation;
                    }
                    throw new ArgumentException("The resource " + uri + " is not an XML document");
            }
        }
    }
}
