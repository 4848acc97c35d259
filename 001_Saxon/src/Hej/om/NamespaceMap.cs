using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// An immutable set of in-scope namespaces: prefix to URI bindings, sorted by prefix. Changing
    /// a binding gives a new map. The xml prefix is always bound implicitly and is never stored.
    /// </summary>
    public class NamespaceMap : NamespaceBindingSet, NamespaceResolver
    {
        private static readonly NamespaceMap EMPTY = new NamespaceMap();

        private readonly string[] prefixes;
        private readonly NamespaceUri[] uris;

        public NamespaceMap()
        {
            prefixes = new string[0];
            uris = new NamespaceUri[0];
        }

        private NamespaceMap(string[] prefixes, NamespaceUri[] uris)
        {
            this.prefixes = prefixes;
            this.uris = uris;
        }

        public static NamespaceMap emptyMap()
        {
            return EMPTY;
        }

        /// <summary>A map with a single binding.</summary>
        public static NamespaceMap of(string prefix, NamespaceUri uri)
        {
            return EMPTY.put(prefix, uri);
        }

        /// <summary>A map holding every binding that a resolver has in scope.</summary>
        public static NamespaceMap fromNamespaceResolver(NamespaceResolver resolver)
        {
            if (resolver is NamespaceMap map)
            {
                return map;
            }
            NamespaceMap result = EMPTY;
            IEnumerator<string> it = resolver.iteratePrefixes();
            while (it.MoveNext())
            {
                string prefix = it.Current;
                NamespaceUri uri = resolver.getURIForPrefix(prefix, true);
                if (uri != null && !uri.isEmpty())
                {
                    result = result.put(prefix, uri);
                }
            }
            return result;
        }

        private int find(string prefix)
        {
            return global::System.Array.BinarySearch(prefixes, prefix, global::System.StringComparer.Ordinal);
        }

        /// <summary>
        /// A map with the prefix bound to the URI, replacing any binding it had. Binding the xml
        /// prefix changes nothing.
        /// </summary>
        public NamespaceMap put(string prefix, NamespaceUri uri)
        {
            if (prefix == "xml")
            {
                return this;
            }
            int i = find(prefix);
            if (i >= 0)
            {
                if (uris[i].Equals(uri))
                {
                    return this;
                }
                NamespaceUri[] u2 = (NamespaceUri[])uris.Clone();
                u2[i] = uri;
                return new NamespaceMap(prefixes, u2);
            }
            int at = ~i;
            string[] p = new string[prefixes.Length + 1];
            NamespaceUri[] u = new NamespaceUri[uris.Length + 1];
            global::System.Array.Copy(prefixes, 0, p, 0, at);
            global::System.Array.Copy(uris, 0, u, 0, at);
            p[at] = prefix;
            u[at] = uri;
            global::System.Array.Copy(prefixes, at, p, at + 1, prefixes.Length - at);
            global::System.Array.Copy(uris, at, u, at + 1, uris.Length - at);
            return new NamespaceMap(p, u);
        }

        /// <summary>A map without any binding for the prefix.</summary>
        public NamespaceMap remove(string prefix)
        {
            int i = find(prefix);
            if (i < 0)
            {
                return this;
            }
            string[] p = new string[prefixes.Length - 1];
            NamespaceUri[] u = new NamespaceUri[uris.Length - 1];
            global::System.Array.Copy(prefixes, 0, p, 0, i);
            global::System.Array.Copy(uris, 0, u, 0, i);
            global::System.Array.Copy(prefixes, i + 1, p, i, prefixes.Length - i - 1);
            global::System.Array.Copy(uris, i + 1, u, i, uris.Length - i - 1);
            return new NamespaceMap(p, u);
        }

        /// <summary>
        /// Apply a namespace declaration: an empty URI undeclares the prefix (as <c>xmlns=""</c>
        /// does for the default namespace), any other URI binds it.
        /// </summary>
        public NamespaceMap bind(string prefix, NamespaceUri uri)
        {
            return uri.isEmpty() ? remove(prefix) : put(prefix, uri);
        }

        /// <summary>The URI bound to a prefix ("" for the default namespace), or null if it is not bound.</summary>
        public NamespaceUri getNamespaceUri(string prefix)
        {
            if (prefix == "xml")
            {
                return NamespaceUri.XML;
            }
            int i = find(prefix);
            return i >= 0 ? uris[i] : null;
        }

        public NamespaceUri getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix.Length == 0 && !useDefault)
            {
                return NamespaceUri.NULL;
            }
            NamespaceUri uri = getNamespaceUri(prefix);
            if (uri == null && prefix.Length == 0)
            {
                return NamespaceUri.NULL;
            }
            return uri;
        }

        /// <summary>The bound prefixes, followed by "xml".</summary>
        public IEnumerator<string> iteratePrefixes()
        {
            foreach (string p in prefixes)
            {
                yield return p;
            }
            yield return "xml";
        }

        public IEnumerator<NamespaceBinding> GetEnumerator()
        {
            for (int i = 0; i < prefixes.Length; i++)
            {
                yield return new NamespaceBinding(prefixes[i], uris[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object other)
        {
            if (!(other is NamespaceMap m) || m.prefixes.Length != prefixes.Length)
            {
                return false;
            }
            for (int i = 0; i < prefixes.Length; i++)
            {
                if (prefixes[i] != m.prefixes[i] || !uris[i].Equals(m.uris[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < prefixes.Length; i++)
            {
                h = h * 31 + (prefixes[i].GetHashCode() ^ uris[i].GetHashCode());
            }
            return h;
        }
    }
}
