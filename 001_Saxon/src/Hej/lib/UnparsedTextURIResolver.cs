namespace Saxon.Hej.lib
{
    using System;
    using System.IO;

    /// <summary>Supplies the text read by unparsed-text() and its relatives.</summary>
    public interface UnparsedTextURIResolver
    {
        /// <summary>
        /// A reader of the resource at an absolute URI, decoded with the requested encoding (null if none was
        /// requested) unless the resource itself shows another; null to decline.
        /// </summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">if the resource cannot be read</exception>
        TextReader resolve(Uri absoluteURI, string encoding, Configuration config);
    }
}
