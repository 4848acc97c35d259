using Saxon.Hej.str;
using Saxon.Hej.z;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Checks names against the XML 1.1 / XML 1.0 fifth edition rules for NCNames and QNames.
    /// </summary>
    public static class NameChecker
    {
        public static bool isNCNameStartChar(int ch)
        {
            return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == '_'
                || (ch >= 0xC0 && ch <= 0xD6) || (ch >= 0xD8 && ch <= 0xF6) || (ch >= 0xF8 && ch <= 0x2FF)
                || (ch >= 0x370 && ch <= 0x37D) || (ch >= 0x37F && ch <= 0x1FFF) || (ch >= 0x200C && ch <= 0x200D)
                || (ch >= 0x2070 && ch <= 0x218F) || (ch >= 0x2C00 && ch <= 0x2FEF) || (ch >= 0x3001 && ch <= 0xD7FF)
                || (ch >= 0xF900 && ch <= 0xFDCF) || (ch >= 0xFDF0 && ch <= 0xFFFD) || (ch >= 0x10000 && ch <= 0xEFFFF);
        }

        public static bool isNCNameChar(int ch)
        {
            return isNCNameStartChar(ch) || (ch >= '0' && ch <= '9') || ch == '-' || ch == '.' || ch == 0xB7
                || (ch >= 0x300 && ch <= 0x36F) || ch == 0x203F || ch == 0x2040;
        }

        public static bool isValidNCName(string name)
        {
            return name != null && isValidNCName(StringTool.codePoints(name));
        }

        /// <summary>Ask whether a sequence of code points is a valid NCName.</summary>
        public static bool isValidNCName(IntIterator codePoints)
        {
            if (!codePoints.hasNext() || !isNCNameStartChar(codePoints.next()))
            {
                return false;
            }
            while (codePoints.hasNext())
            {
                if (!isNCNameChar(codePoints.next()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Ask whether a string is a valid NMTOKEN: one or more name characters, colons included.</summary>
        public static bool isValidNmtoken(UnicodeString token)
        {
            if (token.isEmpty())
            {
                return false;
            }
            IntIterator it = token.codePoints();
            while (it.hasNext())
            {
                int ch = it.next();
                if (ch != ':' && !isNCNameChar(ch))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Split a lexical QName into prefix and local part; the prefix is "" when there is none.
        /// </summary>
        /// <exception cref="QNameException">if the string is not a valid lexical QName</exception>
        public static string[] getQNameParts(string qname)
        {
            int colon = qname.IndexOf(':');
            string prefix = colon < 0 ? "" : qname.Substring(0, colon);
            string local = colon < 0 ? qname : qname.Substring(colon + 1);
            if (colon >= 0 && !isValidNCName(prefix))
            {
                throw new QNameException("Invalid QName prefix " + Saxon.Hej.trans.Err.wrap(qname));
            }
            if (!isValidNCName(local))
            {
                throw new QNameException("Invalid QName local part " + Saxon.Hej.trans.Err.wrap(qname));
            }
            return new[] { prefix, local };
        }
    }
}
