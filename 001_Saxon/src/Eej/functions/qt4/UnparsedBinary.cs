/*
 * Reads the resource at a URI as raw bytes and returns them as an xs:base64Binary value. call
 * passes the static base URI to eval. eval makes the href absolute, asks three resource resolvers
 * for a source, and accepts only a stream-based source, whose bytes it reads in full. The failures
 * it reports itself carry error code FOUT1170.
 */
using System;
using Saxon.Callbacks;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>
    /// Implements the fn:unparsed-binary() function defined in XPath 4.0
    /// </summary>
    public class UnparsedBinary : SystemFunction
    {
        /// <summary>Evaluate the function</summary>
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Saxon.Hej.om.Sequence[] arguments)
        {
            return eval(context, arguments, getStaticBaseUriString());
        }

        /// <summary>Evaluate the unparsed-binary() function</summary>
        /// <exception cref="XPathException"/>
        public static Base64BinaryValue eval(XPathContext context, Saxon.Hej.om.Sequence[] arguments, string baseUri)
        {
            Configuration config = context.getConfiguration();
            var hrefVal = (StringValue)arguments[0].head();
            Uri absoluteURI;
            try
            {
                // Relative references are resolved against baseUri, and a malformed URI is
                // reported as FOUT1170.
                absoluteURI = ResolveURI.makeAbsolute(hrefVal.getStringValue(), baseUri);
            }
            catch (System.UriFormatException)
            {
                throw new XPathException("Invalid URI supplied to unparsed-binary: " + hrefVal.getStringValue(), "FOUT1170");
            }

            var request = new JJ_ResourceRequest();
            request.uri = absoluteURI.ToString();
            request.baseUri = baseUri;
            request.nature = "https://www.iana.org/assignments/media-types/application/binary";
            request.purpose = null;
            Saxon.Ejavax.xml.transform.Source source;
            try
            {
                // The request is offered three resolvers, passed in this order: the one on the
                // dynamic context, the configuration's, then a direct resolver built from the
                // configuration.
                source = request.resolve(new JJ_ResourceResolver[]{context.getResourceResolver(),
                    config.getResourceResolver(),
                    new DirectResourceResolver(config)});
            }
            catch (XPathException e)
            {
                // Resolver errors are passed through maybeWithErrorCode with FOUT1170 before being
                // rethrown.
                throw e.maybeWithErrorCode("FOUT1170");
            }

            // A null source means no resolver produced anything for the URI.
            if (source == null)
            {
                throw new XPathException("unparsed-binary(): failed to resolve URI " + hrefVal, "FOUT1170");
            }

            if (source is Saxon.Ejavax.xml.transform.stream.StreamSource)
            {
                System.IO.Stream stream = ((Saxon.Ejavax.xml.transform.stream.StreamSource)source).getInputStream();
                if (stream == null)
                {
                    throw new XPathException("Resolver for unparsed-binary() returned StreamSource with no InputStream", "FOUT1170");
                }

                try
                {
                    // The whole stream is read into memory before the value is built, and the
                    // stream is closed once it has been read.
                    var data = IOUtils.readAllBytes(stream);
                    stream.Close();
                    return new Base64BinaryValue(data);
                }
                catch (System.IO.IOException e)
                {
                    throw new XPathException(e).withErrorCode("FOUT1170");
                }
            }

            // Any source that is not a StreamSource is rejected.
            throw new XPathException("Resolver for unparsed-binary() returned non-StreamSource", "FOUT1170");
        }
    }
}
