namespace Saxon.Hej.lib
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.serialize;

    /// <summary>Decides where the result documents of xsl:result-document are written.</summary>
    public interface ResultDocumentResolver
    {
        /// <summary>The receiver for the result document with the given href (absolute, or relative to the base URI).</summary>
        Receiver resolve(XPathContext context, string href, string baseUri, SerializationProperties properties);
    }
}
