namespace Saxon.Hej.lib
{
    using ApiFeature = Saxon.Api.Feature;

    /// <summary>
    /// A configuration feature whose value has type T, for typed access through
    /// Configuration.getConfigurationProperty and setConfigurationProperty.
    /// </summary>
    public sealed class Feature<T>
    {
        /// <summary>The URI naming the feature.</summary>
        public readonly string name;
        /// <summary>
        /// The same code as the matching Saxon.Api.Feature, and the key used to look it up in
        /// FeatureIndex.
        /// </summary>
        public readonly int code;
        /// <summary>
        /// FeatureIndex.getData returns null for a code it does not hold, and reading data.uri
        /// below then throws during type initialization. Each code used here therefore needs its
        /// Feature field to have a FeatureKeys field of the same name.
        /// </summary>
        public readonly FeatureData data;

        /// <summary>
        /// Private, so the static fields below are the only instances.
        /// </summary>
        private Feature(int code)
        {
            // This must come before name is set, because name is read from data.uri.
            data = FeatureIndex.getData(code);
            this.code = code;
            name = data.uri;
        }

        /// <summary>
        /// T should agree with the type FeatureIndex derives from the feature's name (bool, int,
        /// string or object), but nothing compares them. For example, TREE_MODEL is
        /// Feature&lt;int&gt; and is listed in FeatureIndex.INTEGER.
        /// </summary>
        public static readonly Feature<bool> ALLOW_MULTITHREADING = new Feature<bool>(ApiFeature.ALLOW_MULTITHREADING.Code);
        public static readonly Feature<bool> STREAMING_FALLBACK = new Feature<bool>(ApiFeature.STREAMING_FALLBACK.Code);
        public static readonly Feature<bool> ALLOW_UNRESOLVED_SCHEMA_COMPONENTS = new Feature<bool>(ApiFeature.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS.Code);
        public static readonly Feature<bool> ALLOW_EXTERNAL_FUNCTIONS = new Feature<bool>(ApiFeature.ALLOW_EXTERNAL_FUNCTIONS.Code);
        public static readonly Feature<bool> STRICT_STREAMABILITY = new Feature<bool>(ApiFeature.STRICT_STREAMABILITY.Code);
        public static readonly Feature<bool> MULTIPLE_SCHEMA_IMPORTS = new Feature<bool>(ApiFeature.MULTIPLE_SCHEMA_IMPORTS.Code);
        public static readonly Feature<bool> ASSERTIONS_CAN_SEE_COMMENTS = new Feature<bool>(ApiFeature.ASSERTIONS_CAN_SEE_COMMENTS.Code);
        public static readonly Feature<bool> USE_XSI_SCHEMA_LOCATION = new Feature<bool>(ApiFeature.USE_XSI_SCHEMA_LOCATION.Code);
        public static readonly Feature<bool> TRACE_OPTIMIZER_DECISIONS = new Feature<bool>(ApiFeature.TRACE_OPTIMIZER_DECISIONS.Code);
        public static readonly Feature<bool> SUPPRESS_EVALUATION_EXPIRY_WARNING = new Feature<bool>(ApiFeature.SUPPRESS_EVALUATION_EXPIRY_WARNING.Code);
        public static readonly Feature<bool> IMPLICIT_SCHEMA_IMPORTS = new Feature<bool>(ApiFeature.IMPLICIT_SCHEMA_IMPORTS.Code);
        public static readonly Feature<bool> EXPATH_FILE_DELETE_TEMPORARY_FILES = new Feature<bool>(ApiFeature.EXPATH_FILE_DELETE_TEMPORARY_FILES.Code);
        public static readonly Feature<bool> LINE_NUMBERING = new Feature<bool>(ApiFeature.LINE_NUMBERING.Code);
        public static readonly Feature<bool> VALIDATION_WARNINGS = new Feature<bool>(ApiFeature.VALIDATION_WARNINGS.Code);
        public static readonly Feature<bool> TIMING = new Feature<bool>(ApiFeature.TIMING.Code);
        public static readonly Feature<string> XSD_VERSION = new Feature<string>(ApiFeature.XSD_VERSION.Code);
        public static readonly Feature<string> STREAMABILITY = new Feature<string>(ApiFeature.STREAMABILITY.Code);
        public static readonly Feature<string> LICENSE_FILE_LOCATION = new Feature<string>(ApiFeature.LICENSE_FILE_LOCATION.Code);
        public static readonly Feature<string> ALLOWED_PROTOCOLS = new Feature<string>(ApiFeature.ALLOWED_PROTOCOLS.Code);
        public static readonly Feature<string> XML_VERSION = new Feature<string>(ApiFeature.XML_VERSION.Code);
        public static readonly Feature<int> XPATH_VERSION_FOR_XSLT = new Feature<int>(ApiFeature.XPATH_VERSION_FOR_XSLT.Code);
        public static readonly Feature<int> XPATH_VERSION_FOR_XSD = new Feature<int>(ApiFeature.XPATH_VERSION_FOR_XSD.Code);
        public static readonly Feature<int> THRESHOLD_FOR_FUNCTION_INLINING = new Feature<int>(ApiFeature.THRESHOLD_FOR_FUNCTION_INLINING.Code);
        public static readonly Feature<bool> XSLT_ENABLE_ASSERTIONS = new Feature<bool>(ApiFeature.XSLT_ENABLE_ASSERTIONS.Code);
        public static readonly Feature<bool> XSLT_SCHEMA_AWARE = new Feature<bool>(ApiFeature.XSLT_SCHEMA_AWARE.Code);
        public static readonly Feature<bool> DISABLE_XSL_EVALUATE = new Feature<bool>(ApiFeature.DISABLE_XSL_EVALUATE.Code);
        public static readonly Feature<bool> XQUERY_INHERIT_NAMESPACES = new Feature<bool>(ApiFeature.XQUERY_INHERIT_NAMESPACES.Code);
        public static readonly Feature<bool> XQUERY_PRESERVE_BOUNDARY_SPACE = new Feature<bool>(ApiFeature.XQUERY_PRESERVE_BOUNDARY_SPACE.Code);
        public static readonly Feature<bool> XQUERY_EMPTY_LEAST = new Feature<bool>(ApiFeature.XQUERY_EMPTY_LEAST.Code);
        public static readonly Feature<string> DEFAULT_COLLATION = new Feature<string>(ApiFeature.DEFAULT_COLLATION.Code);
        public static readonly Feature<string> DEFAULT_COLLECTION = new Feature<string>(ApiFeature.DEFAULT_COLLECTION.Code);
        public static readonly Feature<string> XSLT_VERSION = new Feature<string>(ApiFeature.XSLT_VERSION.Code);
        public static readonly Feature<string> XSLT_INITIAL_MODE = new Feature<string>(ApiFeature.XSLT_INITIAL_MODE.Code);
        public static readonly Feature<string> XSLT_INITIAL_TEMPLATE = new Feature<string>(ApiFeature.XSLT_INITIAL_TEMPLATE.Code);
        public static readonly Feature<string> XQUERY_CONSTRUCTION_MODE = new Feature<string>(ApiFeature.XQUERY_CONSTRUCTION_MODE.Code);
        public static readonly Feature<string> XQUERY_DEFAULT_FUNCTION_NAMESPACE = new Feature<string>(ApiFeature.XQUERY_DEFAULT_FUNCTION_NAMESPACE.Code);
        public static readonly Feature<int> TREE_MODEL = new Feature<int>(ApiFeature.TREE_MODEL.Code);
        /// <summary>
        /// These names are in none of FeatureIndex's type sets and do not end in _CLASS, so their
        /// recorded type is object.
        /// </summary>
        public static readonly Feature<object> TRACE_LISTENER = new Feature<object>(ApiFeature.TRACE_LISTENER.Code);
        public static readonly Feature<object> UNPARSED_TEXT_URI_RESOLVER = new Feature<object>(ApiFeature.UNPARSED_TEXT_URI_RESOLVER.Code);
        public static readonly Feature<object> OUTPUT_URI_RESOLVER = new Feature<object>(ApiFeature.OUTPUT_URI_RESOLVER.Code);
    }
}
