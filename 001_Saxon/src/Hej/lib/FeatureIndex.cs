namespace Saxon.Hej.lib
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using ApiFeature = Saxon.Api.Feature;
    using FeatureKeys = Saxon.Api.FeatureKeys;

    /// <summary>
    /// The table of configuration features, by code and by URI. Codes come from the public
    /// Feature class and URIs from FeatureKeys (the two declare each feature under the same name);
    /// the value type (bool, int, string, or any object) and default are recorded here.
    /// </summary>
    public static class FeatureIndex
    {
        /// <summary>
        /// Both maps are filled only by the static constructor and are read through getData and
        /// all.
        /// </summary>
        private static readonly Dictionary<int, FeatureData> byCode = new Dictionary<int, FeatureData>();
        private static readonly Dictionary<string, FeatureData> byUri = new Dictionary<string, FeatureData>();

        /// <summary>
        /// Boolean features whose default is true. A name in this set or in BOOLEAN_FALSE is typed
        /// bool.
        /// </summary>
        private static readonly HashSet<string> BOOLEAN_TRUE = new HashSet<string> {
            "ALLOW_EXTERNAL_FUNCTIONS", "EXPAND_ATTRIBUTE_DEFAULTS", "USE_TYPED_VALUE_CACHE", "USE_XSI_SCHEMA_LOCATION",
            "XQUERY_EMPTY_LEAST", "XQUERY_INHERIT_NAMESPACES", "XQUERY_PRESERVE_NAMESPACES"
        };

        /// <summary>
        /// Boolean features whose default is false.
        /// </summary>
        private static readonly HashSet<string> BOOLEAN_FALSE = new HashSet<string> {
            "ALLOW_MULTITHREADING", "ALLOW_OLD_JAVA_URI_FORMAT", "ALLOW_SYNTAX_EXTENSIONS", "ASSERTIONS_CAN_SEE_COMMENTS",
            "COMPILE_WITH_TRACING", "DEBUG_BYTE_CODE", "DISABLE_XSL_EVALUATE", "DISPLAY_BYTE_CODE", "DTD_VALIDATION",
            "DTD_VALIDATION_RECOVERABLE", "EAGER_EVALUATION", "EXPATH_FILE_DELETE_TEMPORARY_FILES", "GENERATE_BYTE_CODE",
            "IGNORE_SAX_SOURCE_PARSER", "IMPLICIT_SCHEMA_IMPORTS", "LAZY_CONSTRUCTION_MODE", "LINE_NUMBERING",
            "MARK_DEFAULTED_ATTRIBUTES", "MONITOR_HOT_SPOT_BYTE_CODE", "MULTIPLE_SCHEMA_IMPORTS", "PRE_EVALUATE_DOC_FUNCTION",
            "RECOGNIZE_URI_QUERY_PARAMETERS", "RETAIN_DTD_ATTRIBUTE_TYPES", "STABLE_COLLECTION_URI", "STABLE_UNPARSED_TEXT",
            "STRICT_STREAMABILITY", "STREAMING_FALLBACK", "SUPPRESS_EVALUATION_EXPIRY_WARNING",
            "SUPPRESS_XPATH_WARNINGS", "SUPPRESS_XSLT_NAMESPACE_CHECK", "TIMING", "TRACE_EXTERNAL_FUNCTIONS",
            "TRACE_OPTIMIZER_DECISIONS", "USE_PI_DISABLE_OUTPUT_ESCAPING", "VALIDATION_COMMENTS", "VALIDATION_WARNINGS",
            "VERSION_WARNING", "XINCLUDE", "XQUERY_ALLOW_UPDATE", "XQUERY_MULTIPLE_MODULE_IMPORTS",
            "XQUERY_PRESERVE_BOUNDARY_SPACE", "XQUERY_SCHEMA_AWARE", "XSLT_ENABLE_ASSERTIONS", "XSLT_SCHEMA_AWARE",
            "RETAIN_NODE_FOR_DIAGNOSTICS", "ALLOW_UNRESOLVED_SCHEMA_COMPONENTS", "ALLOW_IMPLAUSIBLE_EXPRESSIONS"
        };

        /// <summary>
        /// Checked after the boolean sets, so a name listed in both would be typed bool.
        /// </summary>
        private static readonly HashSet<string> INTEGER = new HashSet<string> {
            "MAX_COMPILED_CLASSES", "RECOVERY_POLICY", "RESULT_DOCUMENT_THREADS", "SCHEMA_VALIDATION", "THRESHOLD_FOR_COMPILING_TYPES",
            "TREE_MODEL", "REGEX_BACKTRACKING_LIMIT", "XPATH_VERSION_FOR_XSD", "XPATH_VERSION_FOR_XSLT",
            "THRESHOLD_FOR_FUNCTION_INLINING", "THRESHOLD_FOR_HOTSPOT_BYTE_CODE"
        };

        private static readonly HashSet<string> STRING = new HashSet<string> {
            "ALLOWED_PROTOCOLS", "CONFIGURATION_FILE", "DEBUG_BYTE_CODE_DIR", "DEFAULT_COLLATION", "DEFAULT_COLLECTION",
            "DEFAULT_COUNTRY", "DEFAULT_LANGUAGE", "DEFAULT_REGEX_ENGINE", "LICENSE_FILE_LOCATION", "OPTIMIZATION_LEVEL",
            "RECOVERY_POLICY_NAME", "SCHEMA_VALIDATION_MODE", "STANDARD_ERROR_OUTPUT_FILE", "STREAMABILITY",
            "TRACE_LISTENER_OUTPUT_FILE", "TREE_MODEL_NAME", "XML_VERSION", "XQUERY_CONSTRUCTION_MODE",
            "XQUERY_DEFAULT_ELEMENT_NAMESPACE", "XQUERY_DEFAULT_FUNCTION_NAMESPACE", "XQUERY_REQUIRED_CONTEXT_ITEM_TYPE",
            "XQUERY_VERSION", "XSD_VERSION", "XSLT_INITIAL_MODE", "XSLT_INITIAL_TEMPLATE", "XSLT_VERSION", "ZIP_URI_PATTERN"
        };

        /// <summary>
        /// Defaults for features that are not boolean; a name missing here gets null.
        /// SCHEMA_VALIDATION's default is a Validation value, not a literal.
        /// </summary>
        private static readonly Dictionary<string, object> DEFAULTS = new Dictionary<string, object> {
            { "XSD_VERSION", "1.1" }, { "XML_VERSION", "1.0" }, { "ALLOWED_PROTOCOLS", "all" }, { "STREAMABILITY", "off" },
            { "LICENSE_FILE_LOCATION", "" }, { "XPATH_VERSION_FOR_XSD", 20 }, { "XPATH_VERSION_FOR_XSLT", 31 },
            { "THRESHOLD_FOR_FUNCTION_INLINING", 100 }, { "RECOVERY_POLICY", 0 }, { "SCHEMA_VALIDATION", Validation.STRIP }, { "TREE_MODEL", 1 }
        };

        static FeatureIndex()
        {
            foreach (FieldInfo f in typeof(ApiFeature).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                FieldInfo key = typeof(FeatureKeys).GetField(f.Name, BindingFlags.Public | BindingFlags.Static);
                // Skips public static fields that are not Feature values, and features with no
                // FeatureKeys field of the same name. Neither has an entry, so getData returns
                // null for them.
                if (f.FieldType != typeof(ApiFeature) || key == null)
                {
                    continue;
                }
                int code = ((ApiFeature)f.GetValue(null)).Code;
                string uri = (string)key.GetValue(null);
                // The first match wins: the boolean sets, then INTEGER, then STRING or a name
                // ending in _CLASS, and otherwise object. RECOVERY_POLICY is int, while
                // RECOVERY_POLICY_NAME is string.
                Type type = BOOLEAN_TRUE.Contains(f.Name) || BOOLEAN_FALSE.Contains(f.Name) ? typeof(bool)
                    : INTEGER.Contains(f.Name) ? typeof(int)
                    : STRING.Contains(f.Name) || f.Name.EndsWith("_CLASS") ? typeof(string)
                    : typeof(object);
                // A boolean default is true only if the name is in BOOLEAN_TRUE; for example,
                // LINE_NUMBERING defaults to false.
                object dflt = type == typeof(bool) ? BOOLEAN_TRUE.Contains(f.Name) : DEFAULTS.GetValueOrDefault(f.Name);
                FeatureData data = new FeatureData(code, uri, type, dflt);
                // A later field with the same code or URI overwrites the earlier entry.
                byCode[code] = data;
                byUri[uri] = data;
            }
        }

        /// <summary>The feature with this code, or null if there is none.</summary>
        public static FeatureData getData(int code) => byCode.GetValueOrDefault(code);

        /// <summary>The feature with this URI, or null if there is none.</summary>
        public static FeatureData getData(string uri) => byUri.GetValueOrDefault(uri);

        /// <summary>
        /// Enumeration order follows Dictionary, which does not guarantee any order.
        /// </summary>
        public static IEnumerable<FeatureData> all() => byCode.Values;
    }
}
