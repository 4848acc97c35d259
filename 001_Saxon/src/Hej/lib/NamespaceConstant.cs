namespace Saxon.Hej.lib
{
    /// <summary>Namespace URIs as strings, for use where a constant string is needed (as in switch cases).</summary>
    public static class NamespaceConstant
    {
        public const string XML = "http://www.w3.org/XML/1998/namespace";
        public const string XSLT = "http://www.w3.org/1999/XSL/Transform";
        public const string SCHEMA = "http://www.w3.org/2001/XMLSchema";
        public const string SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string FN = "http://www.w3.org/2005/xpath-functions";
        public const string XPATH_FUNCTIONS = FN;
        public const string MATH = "http://www.w3.org/2005/xpath-functions/math";
        public const string MAP_FUNCTIONS = "http://www.w3.org/2005/xpath-functions/map";
        public const string ARRAY_FUNCTIONS = "http://www.w3.org/2005/xpath-functions/array";
        public const string ERR = "http://www.w3.org/2005/xqt-errors";
        public const string CODEPOINT_COLLATION_URI = "http://www.w3.org/2005/xpath-functions/collation/codepoint";
        /// <summary>The namespace of the processor's own extension functions and instructions.</summary>
        public const string SAXON = "http://saxon.sf.net/";
        /// <summary>The namespace of the elements of an exported (compiled) stylesheet package.</summary>
        public const string SAXON_XSLT_EXPORT = "http://ns.weldelia.com/xslt/export";

        /// <summary>
        /// The namespace a prefix conventionally stands for (xml, xs, xsi, xsl, fn, math, err and the
        /// processor's own prefix); null for any other prefix.
        /// </summary>
        public static string getUriForConventionalPrefix(string prefix) => prefix switch
        {
            "xml" => XML,
            "xs" => SCHEMA,
            "xsi" => SCHEMA_INSTANCE,
            "xsl" => XSLT,
            "fn" => FN,
            "math" => MATH,
            "err" => ERR,
            "saxon" => SAXON,
            _ => null
        };
    }
}
