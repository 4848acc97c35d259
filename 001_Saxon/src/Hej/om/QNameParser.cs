using Saxon.Hej.trans;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Parses names written in an XPath expression, <c>prefix:local</c>, <c>local</c> or
    /// <c>Q{uri}local</c>, resolving prefixes with a namespace resolver. Errors are static errors.
    /// </summary>
    public class QNameParser
    {
        private readonly NamespaceResolver resolver;

        public QNameParser(NamespaceResolver resolver)
        {
            this.resolver = resolver;
        }

        /// <param name="lexicalName">the name as written</param>
        /// <param name="defaultNS">the namespace of an unprefixed name</param>
        /// <exception cref="XPathException">XPST0003 if the name is not valid, XPST0081 if its prefix is not declared</exception>
        public StructuredQName parse(string lexicalName, NamespaceUri defaultNS)
        {
            lexicalName = lexicalName.Trim();
            if (lexicalName.StartsWith("Q{"))
            {
                int close = lexicalName.IndexOf('}');
                if (close < 0)
                {
                    throw error("Invalid EQName: closing brace not found", "XPST0003");
                }
                string uri = lexicalName.Substring(2, close - 2);
                if (uri.IndexOf('{') >= 0)
                {
                    throw error("Invalid EQName: URI contains opening brace", "XPST0003");
                }
                string local = lexicalName.Substring(close + 1);
                if (!NameChecker.isValidNCName(local))
                {
                    throw error("Invalid EQName: local part " + Err.wrap(local) + " is not a valid NCName", "XPST0003");
                }
                return new StructuredQName("", uri, local);
            }
            string[] parts;
            try
            {
                parts = NameChecker.getQNameParts(lexicalName);
            }
            catch (QNameException e)
            {
                throw error(e.Message, "XPST0003");
            }
            if (parts[0].Length == 0)
            {
                return new StructuredQName("", defaultNS, parts[1]);
            }
            NamespaceUri ns = resolver.getURIForPrefix(parts[0], false);
            if (ns == null)
            {
                throw error("Namespace prefix " + Err.wrap(parts[0]) + " has not been declared", "XPST0081");
            }
            return new StructuredQName(parts[0], ns, parts[1]);
        }

        private static XPathException error(string message, string code)
        {
            XPathException e = new XPathException(message, code);
            e.setIsStaticError(true);
            return e;
        }
    }
}
