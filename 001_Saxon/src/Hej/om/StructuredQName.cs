using Saxon.Hej.trans;

namespace Saxon.Hej.om
{
    /// <summary>
    /// An expanded QName (namespace URI and local part) that also keeps the prefix it was written
    /// with. Equality and hashing ignore the prefix.
    /// </summary>
    public class StructuredQName
    {
        private readonly string prefix;
        private readonly NamespaceUri uri;
        private readonly string localName;

        public StructuredQName(string prefix, NamespaceUri uri, string localName)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? NamespaceUri.NULL;
            this.localName = localName;
        }

        public StructuredQName(string prefix, string uri, string localName)
            : this(prefix, NamespaceUri.of(uri), localName)
        {
        }

        /// <summary>
        /// Make a name from Clark notation: <c>{uri}local</c>, or a plain local name in no namespace.
        /// </summary>
        public static StructuredQName fromClarkName(string expandedName)
        {
            if (expandedName.StartsWith("{"))
            {
                int close = expandedName.IndexOf('}');
                if (close < 0)
                {
                    throw new Saxon.Ejava.lang.IllegalArgumentException("No closing '}' in Clark name " + expandedName);
                }
                return new StructuredQName("", expandedName.Substring(1, close - 1), expandedName.Substring(close + 1));
            }
            return new StructuredQName("", NamespaceUri.NULL, expandedName);
        }

        /// <summary>
        /// Make a name from an EQName as written in XPath 4.0: either <c>Q{uri}local</c>, or a plain
        /// local name, which is in no namespace.
        /// </summary>
        public static StructuredQName fromEQName40(string eqName)
        {
            if (eqName.StartsWith("Q{"))
            {
                int close = eqName.IndexOf('}');
                if (close < 0)
                {
                    throw new Saxon.Ejava.lang.IllegalArgumentException("No closing '}' in EQName " + eqName);
                }
                return new StructuredQName("", eqName.Substring(2, close - 2), eqName.Substring(close + 1));
            }
            return new StructuredQName("", NamespaceUri.NULL, eqName);
        }

        /// <summary>
        /// Make a name from a lexical QName, resolving its prefix.
        /// </summary>
        /// <param name="lexicalName">the name as written: <c>prefix:local</c> or <c>local</c>, or also
        /// <c>Q{uri}local</c> when <paramref name="allowEQName"/> is not 0</param>
        /// <param name="useDefault">whether an unprefixed name takes the default namespace of the resolver</param>
        /// <param name="allowEQName">0 if only lexical QNames are accepted; otherwise URI-qualified names are accepted too</param>
        /// <param name="resolver">resolves the prefix</param>
        /// <exception cref="XPathException">FOCA0002 if the name is invalid; FONS0004 if the prefix is not bound</exception>
        public static StructuredQName fromLexicalQName(string lexicalName, bool useDefault, int allowEQName, NamespaceResolver resolver)
        {
            lexicalName = lexicalName.Trim();
            if (allowEQName != 0 && lexicalName.StartsWith("Q{"))
            {
                int close = lexicalName.IndexOf('}');
                if (close < 0)
                {
                    throw new XPathException("Invalid EQName: closing brace not found", "FOCA0002");
                }
                string local = lexicalName.Substring(close + 1);
                if (!NameChecker.isValidNCName(local))
                {
                    throw new XPathException("Invalid EQName: local part " + Err.wrap(local) + " is not a valid NCName", "FOCA0002");
                }
                return new StructuredQName("", lexicalName.Substring(2, close - 2), local);
            }
            string[] parts;
            try
            {
                parts = NameChecker.getQNameParts(lexicalName);
            }
            catch (QNameException e)
            {
                throw new XPathException(e.Message, "FOCA0002");
            }
            NamespaceUri uri = resolver.getURIForPrefix(parts[0], useDefault);
            if (uri == null)
            {
                throw new XPathException("Namespace prefix " + Err.wrap(parts[0]) + " has not been declared", "FONS0004");
            }
            return new StructuredQName(parts[0], uri, parts[1]);
        }

        public string getPrefix()
        {
            return prefix;
        }

        public NamespaceUri getNamespaceUri()
        {
            return uri;
        }

        public string getLocalPart()
        {
            return localName;
        }

        public bool hasURI(NamespaceUri ns)
        {
            return uri.Equals(ns);
        }

        public StructuredQName getStructuredQName()
        {
            return this;
        }

        /// <summary>The name as written: <c>prefix:local</c>, or <c>local</c> when there is no prefix.</summary>
        public string getDisplayName()
        {
            return prefix.Length == 0 ? localName : prefix + ":" + localName;
        }

        /// <summary>The name in Clark notation: <c>{uri}local</c>, or <c>local</c> when in no namespace.</summary>
        public string getClarkName()
        {
            return uri.isEmpty() ? localName : "{" + uri + "}" + localName;
        }

        /// <summary>The name as a URI-qualified name: <c>Q{uri}local</c>.</summary>
        public string getEQName()
        {
            return "Q{" + uri + "}" + localName;
        }

        public NamespaceBinding getNamespaceBinding()
        {
            return new NamespaceBinding(prefix, uri);
        }

        public override bool Equals(object other)
        {
            return other is StructuredQName q && localName == q.localName && uri.Equals(q.uri);
        }

        public override int GetHashCode()
        {
            return computeHashCode(uri, localName);
        }

        /// <summary>The hash code shared by every representation of the name (uri, local).</summary>
        internal static int computeHashCode(NamespaceUri uri, string local)
        {
            return local.GetHashCode() ^ uri.GetHashCode();
        }

        public override string ToString()
        {
            return getDisplayName();
        }
    }
}
