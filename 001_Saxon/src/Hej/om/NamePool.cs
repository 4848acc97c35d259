using System.Collections.Generic;
using Saxon.Ejava.lang;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Allocates fingerprints: small integers each standing for one expanded name (URI and local
    /// part), shared by everything that uses one configuration. A name keeps its fingerprint for
    /// the life of the pool. Fingerprints below 1024 are reserved for the standard names
    /// (the names of the XSLT, XML Schema and XML vocabularies); the pool allocates from 1024 up.
    /// </summary>
    public class NamePool
    {
        /// <summary>Mask that extracts the fingerprint from a name code.</summary>
        public const int FP_MASK = 0xFFFFF;

        private const int FIRST_ALLOCATED = 1024;

        private readonly object sync = new object();
        private readonly Dictionary<NamespaceUri, Dictionary<string, int>> index = new Dictionary<NamespaceUri, Dictionary<string, int>>();
        private readonly List<StructuredQName> names = new List<StructuredQName>();
        private readonly Dictionary<NamespaceUri, string> prefixes = new Dictionary<NamespaceUri, string>
        {
            { NamespaceUri.XML, "xml" },
            { NamespaceUri.SCHEMA, "xs" },
            { NamespaceUri.SCHEMA_INSTANCE, "xsi" },
            { NamespaceUri.XSLT, "xsl" },
            { NamespaceUri.FN, "fn" },
            { NamespaceUri.SAXON, "saxon" }
        };

        /// <summary>Get the fingerprint of a name, allocating one if the name is new.</summary>
        public int allocateFingerprint(NamespaceUri uri, string local)
        {
            int standard = StandardNames.getFingerprint(uri, local);
            if (standard != -1)
            {
                return standard;
            }
            lock (sync)
            {
                if (!index.TryGetValue(uri, out Dictionary<string, int> locals))
                {
                    locals = new Dictionary<string, int>();
                    index[uri] = locals;
                }
                if (locals.TryGetValue(local, out int fp))
                {
                    return fp;
                }
                fp = FIRST_ALLOCATED + names.Count;
                if (fp > FP_MASK)
                {
                    throw new IllegalStateException("Too many distinct names in the name pool");
                }
                names.Add(new StructuredQName("", uri, local));
                locals[local] = fp;
                return fp;
            }
        }

        /// <summary>Get the fingerprint of a name written in Clark notation, allocating one if needed.</summary>
        public int allocateClarkName(string expandedName)
        {
            StructuredQName q = StructuredQName.fromClarkName(expandedName);
            return allocateFingerprint(q.getNamespaceUri(), q.getLocalPart());
        }

        /// <summary>Get the fingerprint of a name, or -1 if none has been allocated.</summary>
        public int getFingerprint(NamespaceUri uri, string local)
        {
            int standard = StandardNames.getFingerprint(uri, local);
            if (standard != -1)
            {
                return standard;
            }
            lock (sync)
            {
                return index.TryGetValue(uri, out Dictionary<string, int> locals) && locals.TryGetValue(local, out int fp) ? fp : -1;
            }
        }

        private StructuredQName lookup(int nameCode)
        {
            int fp = nameCode & FP_MASK;
            StructuredQName standard = fp < FIRST_ALLOCATED ? StandardNames.getStructuredQName(fp) : null;
            if (standard != null)
            {
                return standard;
            }
            lock (sync)
            {
                if (fp < FIRST_ALLOCATED || fp >= FIRST_ALLOCATED + names.Count)
                {
                    throw new IllegalArgumentException("Unknown fingerprint " + fp);
                }
                return names[fp - FIRST_ALLOCATED];
            }
        }

        public NamespaceUri getURI(int nameCode)
        {
            return lookup(nameCode).getNamespaceUri();
        }

        public string getLocalName(int nameCode)
        {
            return lookup(nameCode).getLocalPart();
        }

        /// <summary>The name in Clark notation: <c>{uri}local</c>, or <c>local</c> in no namespace.</summary>
        public string getClarkName(int nameCode)
        {
            return lookup(nameCode).getClarkName();
        }

        /// <summary>The name as <c>Q{uri}local</c>.</summary>
        public string getEQName(int nameCode)
        {
            return lookup(nameCode).getEQName();
        }

        /// <summary>
        /// The name with a prefix known for its namespace (see <see cref="suggestPrefixForURI"/>);
        /// the local name in no namespace, the EQName when no prefix is known.
        /// </summary>
        public string getDisplayName(int nameCode)
        {
            StructuredQName q = getStructuredQName(nameCode);
            if (q.getNamespaceUri().isEmpty() || q.getPrefix().Length != 0)
            {
                return q.getDisplayName();
            }
            return q.getEQName();
        }

        /// <summary>The name, with the prefix known for its namespace, or "" if none is known.</summary>
        public StructuredQName getStructuredQName(int nameCode)
        {
            StructuredQName q = lookup(nameCode);
            if (q.getNamespaceUri().isEmpty())
            {
                return q;
            }
            return new StructuredQName(suggestPrefixForURI(q.getNamespaceUri()) ?? "", q.getNamespaceUri(), q.getLocalPart());
        }

        /// <summary>
        /// A prefix that has been used with a namespace (the conventional one for the well-known
        /// namespaces), or null if none is known.
        /// </summary>
        public string suggestPrefixForURI(NamespaceUri uri)
        {
            lock (sync)
            {
                return prefixes.TryGetValue(uri, out string prefix) ? prefix : null;
            }
        }

        /// <summary>Remember a prefix used with a namespace, unless one is already known.</summary>
        internal void suggestPrefix(string prefix, NamespaceUri uri)
        {
            if (prefix.Length == 0 || uri.isEmpty())
            {
                return;
            }
            lock (sync)
            {
                prefixes.TryAdd(uri, prefix);
            }
        }
    }
}
