namespace Saxon.Hej.serialize
{
    using Saxon.Ejava.util;

    /// <summary>Names of serialization parameters, as used for keys in output Properties.</summary>
    public static class SaxonOutputKeys
    {
        public const string METHOD = "method";
        public const string VERSION = "version";
        public const string ENCODING = "encoding";
        public const string OMIT_XML_DECLARATION = "omit-xml-declaration";
        public const string STANDALONE = "standalone";
        public const string DOCTYPE_PUBLIC = "doctype-public";
        public const string DOCTYPE_SYSTEM = "doctype-system";
        public const string CDATA_SECTION_ELEMENTS = "cdata-section-elements";
        public const string INDENT = "indent";
        public const string MEDIA_TYPE = "media-type";
        public const string HTML_VERSION = "html-version";
        public const string ESCAPE_URI_ATTRIBUTES = "escape-uri-attributes";
        public const string UNDECLARE_PREFIXES = "undeclare-prefixes";
        public const string USE_CHARACTER_MAPS = "use-character-maps";
        public const string SUPPRESS_INDENTATION = "suppress-indentation";
        public const string CANONICAL = "canonical";
        /// <summary>
        /// Saxon-specific parameters are keyed by their Clark names, unlike the standard ones.
        /// </summary>
        public const string INDENT_SPACES = "{http://saxon.sf.net/}indent-spaces";
        public const string LINE_LENGTH = "{http://saxon.sf.net/}line-length";
        public const string DOUBLE_SPACE = "{http://saxon.sf.net/}double-space";
        public const string CHARACTER_REPRESENTATION = "{http://saxon.sf.net/}character-representation";
        public const string RECOGNIZE_BINARY = "{http://saxon.sf.net/}recognize-binary";
        public const string ATTRIBUTE_ORDER = "{http://saxon.sf.net/}attribute-order";
        public const string NEXT_IN_CHAIN = "{http://saxon.sf.net/}next-in-chain";
        public const string NEXT_IN_CHAIN_BASE_URI = "{http://saxon.sf.net/}next-in-chain-base-uri";

        /// <summary>True if the html-version property (default 5) asks for HTML5.</summary>
        public static bool isHtmlVersion5(Properties properties)
        {
            // html-version is used when set, otherwise version; when neither is set the answer is
            // HTML5.
            string v = properties.getProperty(HTML_VERSION);
            if (v == null)
            {
                v = properties.getProperty(VERSION);
            }
            // Only the leading character is tested after trimming, so "5", "5.0" and " 5 " all
            // count.
            return v == null || v.Trim().StartsWith("5");
        }

        /// <summary>True if xhtml output is asked to follow HTML5 rules (html-version starting with 5).</summary>
        public static bool isXhtmlHtmlVersion5(Properties properties)
        {
            string v = properties.getProperty(HTML_VERSION);
            // Unlike the html check, version is ignored here and an absent html-version means
            // false.
            return v != null && v.Trim().StartsWith("5");
        }
    }
}
