namespace Saxon.Hej.lib
{
    using Saxon.Hej.om;

    /// <summary>Namespace and collation URIs as strings (the same values as the NamespaceUri constants).</summary>
    public static class NamespaceConstant
    {
        public const string XML = "http://www.w3.org/XML/1998/namespace";
        public const string XSLT = "http://www.w3.org/1999/XSL/Transform";
        public const string SCHEMA = "http://www.w3.org/2001/XMLSchema";
        public const string SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string FN = "http://www.w3.org/2005/xpath-functions";
        public const string XPATH_FUNCTIONS = FN;
        /// <summary>
        /// Built by concatenating constants, so this is still a compile-time constant.
        /// </summary>
        public const string MATH = FN + "/math";
        public const string MAP_FUNCTIONS = FN + "/map";
        public const string ARRAY_FUNCTIONS = FN + "/array";
        public const string ERR = "http://www.w3.org/2005/xqt-errors";
        public const string CODEPOINT_COLLATION_URI = FN + "/collation/codepoint";
        /// <summary>
        /// static readonly rather than const, because the value comes from a method call at run
        /// time.
        /// </summary>
        public static readonly string SAXON = NamespaceUri.SAXON.ToString();
        public static readonly string SAXON_XSLT_EXPORT = NamespaceUri.SAXON_XSLT_EXPORT.ToString();

        /// <summary>The URI conventionally bound to a prefix (xml, xsl, xs, xsi, fn, math, err, saxon), or null.</summary>
        public static string getUriForConventionalPrefix(string prefix)
        {
            // An exact, case-sensitive match. Prefixes not listed, such as map and array, give
            // null.
            switch (prefix)
            {
                case "xml": return XML;
                case "xsl": return XSLT;
                case "xs": return SCHEMA;
                case "xsi": return SCHEMA_INSTANCE;
                case "fn": return FN;
                case "math": return MATH;
                case "err": return ERR;
                case "saxon": return SAXON;
                default: return null;
            }
        }
    }
}
