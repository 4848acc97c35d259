/*
 * Base class that turns a URI into an input stream for resource-reading functions. The request is
 * resolved relative to the static base URI, first through the configured resource resolver and
 * then through a direct resolver. A stream source that names a location but has no stream yet is
 * opened explicitly.
 */
using System;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Callbacks;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Impl.Overrides;
using Saxon.Ejava.net;


namespace Saxon.Eej.functions.extfn
{
    public abstract class ResourceAccessFunction : SystemFunction {
        protected internal Stream resolveResourceAccess(
                XPathContext context, string uri)  {

            JJ_ResourceResolver rr1 = context.getConfiguration().getResourceResolver();
            DirectResourceResolver rr2 = new DirectResourceResolver(context.getConfiguration());
            JJ_ResourceRequest request = new JJ_ResourceRequest();
            request.uri = uri;
            request.baseUri = getRetainedStaticContext().getStaticBaseUriString();
            request.nature = "https://www.iana.org/assignments/media-types/application/binary";
            Source resolvedSource = request.resolve(new JJ_ResourceResolver[]{rr1, rr2});
            // An augmented source is unwrapped so the stream check below sees the source it
            // contains.
            if (resolvedSource is AugmentedSource) {
                resolvedSource = ((AugmentedSource) resolvedSource).getContainedSource();
            }
            if (resolvedSource is StreamSource) {
                StreamSource streamSource = (StreamSource) resolvedSource;
                // The system ID is resolved against the base URI when there is one, and the stream
                // opened from it is stored on the source before being returned.
                if (streamSource.getInputStream() == null && streamSource.getSystemId() != null) {
                    string resolvedUri;
                    if (request.baseUri != null) {
                        resolvedUri = new Uri(
                            new Uri(request.baseUri, UriKind.RelativeOrAbsolute),
                                streamSource.getSystemId()).ToString();
                    } else {
                        resolvedUri = new Uri(streamSource.getSystemId(), UriKind.RelativeOrAbsolute).ToString();
                    }
                    Stream newStream = ResourceLoader.urlStream(context.getConfiguration(), resolvedUri);
                    streamSource.setInputStream(newStream);
                }
                return streamSource.getInputStream();
            }
            // Sources other than stream sources yield null, which callers must handle.
            return null;
        }
    }
}
