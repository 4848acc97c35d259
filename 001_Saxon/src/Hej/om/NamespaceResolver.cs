using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Resolves namespace prefixes to URIs, as the in-scope namespaces of an element or of a
    /// static context do.
    /// </summary>
    public interface NamespaceResolver
    {
        /// <summary>
        /// Get the URI bound to a prefix. For the empty prefix, gives the default namespace if
        /// <paramref name="useDefault"/> is true, else <see cref="NamespaceUri.NULL"/>.
        /// </summary>
        /// <returns>the URI, or null if the prefix is not bound</returns>
        NamespaceUri getURIForPrefix(string prefix, bool useDefault);

        /// <summary>List the prefixes in scope, including "" if a default namespace is declared.</summary>
        IEnumerator<string> iteratePrefixes();
    }
}
