using System;

namespace Saxon.Api
{
    /// <summary>
    /// A request for a resource, passed to a <see cref="ResourceResolver"/>: the URI wanted and the
    /// nature of the resource (for example the XSLT namespace, for a stylesheet module).
    /// </summary>
    public class ResourceRequest
    {
        /// <summary>The absolute URI of the resource.</summary>
        public Uri Uri { get; set; }

        /// <summary>A URI saying what kind of resource is wanted.</summary>
        public string Nature { get; set; }
    }
}
