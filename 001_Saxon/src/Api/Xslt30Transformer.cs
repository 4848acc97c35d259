namespace Saxon.Api
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Saxon.Api.Support;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej;
    using Saxon.Hej.lib;

    /// <summary>
    /// A loaded stylesheet run in the XSLT 3.0 way: parameters and a global context item are set once,
    /// then templates may be applied to any value, or named templates called, any number of times.
    /// Made by <see cref="XsltExecutable.Load30"/>.
    /// </summary>
    public class Xslt30Transformer
    {
        private readonly Saxon.Hej.s9api.Xslt30Transformer transformer;

        internal Xslt30Transformer(Saxon.Hej.s9api.Xslt30Transformer transformer)
        {
            this.transformer = transformer;
        }

        /// <summary>The engine transformer underneath.</summary>
        public Saxon.Hej.s9api.Xslt30Transformer GetUnderlyingXslt30Transformer => transformer;

        /// <summary>Supply the values of the stylesheet parameters, once, before the first transformation.</summary>
        public void SetStylesheetParameters(IDictionary<QName, XdmValue> parameters) => transformer.setStylesheetParameters(parameters);

        /// <summary>Apply templates to the document read from the stream, which is also the global context item unless one is set.</summary>
        public void ApplyTemplates(Stream input, Uri baseUri, IDestination destination) =>
            transformer.applyTemplates(new StreamSource(input, baseUri.ToString()), destination.UnderlyingDestination);

        /// <summary>Call a named template; null calls xsl:initial-template.</summary>
        public void CallTemplate(QName templateName, IDestination destination) =>
            transformer.callTemplate(templateName, destination.UnderlyingDestination);

        /// <summary>Resolves the URIs of unparsed-text() through a user's resolver; a null answer leaves them to the standard resolution.</summary>
        internal class WrappedTextResolver : UnparsedTextURIResolver
        {
            private readonly ResourceResolver resolver;

            public WrappedTextResolver(ResourceResolver resolver)
            {
                this.resolver = resolver;
            }

            public TextReader resolve(Uri absoluteURI, string encoding, Configuration config)
            {
                IResource resource = resolver(new ResourceRequest { Uri = absoluteURI, Nature = "https://www.iana.org/assignments/media-types/text/plain" });
                return resource switch
                {
                    null => null,
                    TextResource text => text.TextReader,
                    _ => new StringReader(((Saxon.Hej.om.Item)resource.GetXdmItem().value).getStringValue())
                };
            }
        }
    }
}
