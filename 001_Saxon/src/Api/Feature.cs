using System;
using Saxon.Hej;
using Saxon.Hej.trans;

namespace Saxon.Api
{
    /// <summary>
    /// This is an enum class defining the features for which setting and getting
    /// is available through the generic <code>setConfigurationProperty(Feature, Object)</code>
    /// and <code>getConfigurationProperty(Feature)</code> methods.
    /// </summary>
    /// <since>9.5</since>
    /// <seealso cref="Processor.GetConfigurationProperty(Feature)"/>
    /// <seealso cref="Processor.SetConfigurationProperty(Feature, object)"/>
    /// <seealso cref="FeatureKeys"/>
    public class Feature
    {

        /// <summary>
        /// Numeric identity of the feature. Codes are fixed per field and are not contiguous: 10,
        /// 11 and 52 belong to no feature in this class, so a code is not a position in a dense
        /// table running from 1 to the number of features.
        /// </summary>
        public readonly int Code;

        /// <summary>
        /// Private, so the only Feature objects are the static fields declared below. Callers
        /// choose one of those fields and never build a code of their own.
        /// </summary>
        private Feature(int Code)
        {
            this.Code = Code;
        }


        /// <summary>This feature governs the behaviour of calls to internal or external extension functions written in Java. If the value is
        /// set to false, no such calls are allowed: any call causes an error when the stylesheet is compiled, or if a query
        /// or stylesheet is compiled on one Configuration and then executed in another, the error occurs at run-time.
        /// If the value is true, then calls to external functions are permitted, though it is still possible to reject
        /// such calls on a per-function basis.
        /// See also integrated functions, which allow integrated "function libraries" to provide alternative
        /// implementations.</summary>
        public static Feature ALLOW_EXTERNAL_FUNCTIONS = new Feature(1);
        /// <summary>This feature governs whether a stylesheet or query is permitted to run in multi-threaded mode. This feature
        /// makes no difference unless multi-threading is possible: it has no effect for stylesheets that do not use
        /// <code>xsl:result-document</code> or for queries that do not call the <code>fn:put()</code>.</summary>
        public static Feature ALLOW_MULTITHREADING = new Feature(2);
        public static Feature ALLOW_OLD_JAVA_URI_FORMAT = new Feature(3);
        public static Feature ALLOW_SYNTAX_EXTENSIONS = new Feature(4);
        public static Feature ASSERTIONS_CAN_SEE_COMMENTS = new Feature(5);
        /// <summary>
        /// This field and the next have distinct codes, 6 and 7. The same split between a plain
        /// resolver feature and a _CLASS one is documented for MODULE_URI_RESOLVER and
        /// SCHEMA_URI_RESOLVER: the first is given an instance, the second the name of a class.
        /// </summary>
        public static Feature COLLATION_URI_RESOLVER = new Feature(6);
        public static Feature COLLATION_URI_RESOLVER_CLASS = new Feature(7);
        public static Feature COLLECTION_FINDER = new Feature(8);
        public static Feature COLLECTION_FINDER_CLASS = new Feature(9);
        /// <summary>
        /// The sequence jumps from 9 to 12 here; codes 10 and 11 are not assigned to any feature in
        /// this class.
        /// </summary>
        public static Feature COMPILE_WITH_TRACING = new Feature(12);
        public static Feature CONFIGURATION = new Feature(13);
        /// <summary>
        /// This feature provides the location of a configuration file for a Saxon configuration to be used in a .NET
        /// environment. Typically this might be the value of ConfigurationManager.AppSettings["saxon9-config"].
        /// Note: this feature is valid only for the .NET product
        /// </summary>
        public static Feature CONFIGURATION_FILE = new Feature(14);
        public static Feature DEBUG_BYTE_CODE = new Feature(15);
        public static Feature DEBUG_BYTE_CODE_DIR = new Feature(16);
        public static Feature DEFAULT_COLLATION = new Feature(17);
        public static Feature DEFAULT_COLLECTION = new Feature(18);
        public static Feature DEFAULT_COUNTRY = new Feature(19);
        public static Feature DEFAULT_LANGUAGE = new Feature(20);
        public static Feature DEFAULT_REGEX_ENGINE = new Feature(21);
        public static Feature DISABLE_XSL_EVALUATE = new Feature(22);
        public static Feature DISPLAY_BYTE_CODE = new Feature(23);
        /// <summary>
        /// Its string key ends in "validation" alone, with no "dtd" in it.
        /// DTD_VALIDATION_RECOVERABLE, code 25, does spell it out.
        /// </summary>
        public static Feature DTD_VALIDATION = new Feature(24);
        public static Feature DTD_VALIDATION_RECOVERABLE = new Feature(25);
        public static Feature EAGER_EVALUATION = new Feature(26);
        public static Feature ENTITY_RESOLVER_CLASS = new Feature(27);
        public static Feature ENVIRONMENT_VARIABLE_RESOLVER = new Feature(28);
        public static Feature ENVIRONMENT_VARIABLE_RESOLVER_CLASS = new Feature(29);
        public static Feature ERROR_LISTENER_CLASS = new Feature(30);
        public static Feature EXPAND_ATTRIBUTE_DEFAULTS = new Feature(31);
        public static Feature EXPATH_FILE_DELETE_TEMPORARY_FILES = new Feature(32);
        public static Feature GENERATE_BYTE_CODE = new Feature(33);
        public static Feature IGNORE_SAX_SOURCE_PARSER = new Feature(34);
        public static Feature IMPLICIT_SCHEMA_IMPORTS = new Feature(35);
        public static Feature LAZY_CONSTRUCTION_MODE = new Feature(36);
        public static Feature LICENSE_FILE_LOCATION = new Feature(37);
        public static Feature LINE_NUMBERING = new Feature(38);
        public static Feature MARK_DEFAULTED_ATTRIBUTES = new Feature(39);
        public static Feature MAX_COMPILED_CLASSES = new Feature(40);
        public static Feature MESSAGE_EMITTER_CLASS = new Feature(41);
        /// <summary>
        /// This feature provides an instance of the interface <code>ModuleURIResolver</code>,
        /// which is called to resolve URIs appearing in an <code>import module</code>
        /// declaration.
        /// </summary>
        public static Feature MODULE_URI_RESOLVER = new Feature(42);
        /// <summary>
        /// This feature provides the name of a class which is called to resolve URIs appearing in
        /// an <code>import module</code> declaration.
        /// </summary>
        public static Feature MODULE_URI_RESOLVER_CLASS = new Feature(43);
        /// <summary>
        /// This feature determines whether Saxon is allowed to compile expressions to bytecode
        /// after they have been dynamically executed a number of times (where the target platform permits this).
        /// The threshold number if controlled by a separate feature. By default Saxon uses its own build-time setting.
        /// </summary>
        public static Feature MONITOR_HOT_SPOT_BYTE_CODE = new Feature(44);
        public static Feature MULTIPLE_SCHEMA_IMPORTS = new Feature(45);
        public static Feature NAME_POOL = new Feature(46);
        public static Feature OCCURRENCE_LIMITS = new Feature(47);
        public static Feature OPTIMIZATION_LEVEL = new Feature(48);
        public static Feature OUTPUT_URI_RESOLVER = new Feature(49);
        public static Feature OUTPUT_URI_RESOLVER_CLASS = new Feature(50);
        public static Feature PRE_EVALUATE_DOC_FUNCTION = new Feature(51);
        /// <summary>
        /// Code 52 is skipped between PRE_EVALUATE_DOC_FUNCTION and this field.
        /// </summary>
        public static Feature RECOGNIZE_URI_QUERY_PARAMETERS = new Feature(53);
        /// <summary>
        /// RECOVERY_POLICY and RECOVERY_POLICY_NAME, code 55, are separate codes. Per its summary,
        /// the _NAME form sets the same policy by one of three names.
        /// </summary>
        public static Feature RECOVERY_POLICY = new Feature(54);
        /// <summary>
        /// This feature is part of Saxon's recovery policy mechanism. It allows the policy to be set simply as one
        /// of "recoverSilently", "recoverWithWarnings", or "doNotRecover".
        /// </summary>
        public static Feature RECOVERY_POLICY_NAME = new Feature(55);
        /// <summary>
        /// This feature determines the maximum number of threads used when processing
        /// <code>xsl:result-document</code> or <code>fn:put()</code> using the Saxon-EE
        /// parallel processing options.
        /// </summary>
        public static Feature RESULT_DOCUMENT_THREADS = new Feature(56);
        public static Feature RETAIN_DTD_ATTRIBUTE_TYPES = new Feature(57);
        /// <summary>
        /// This feature provides an instance of the interface <code>SchemaURIResolver</code>,
        /// which is called to resolve URIs appearing in an <code>xsl:import-schema</code>
        /// declaration or an <code>import schema</code> declaration in a query prolog.
        /// </summary>
        public static Feature SCHEMA_URI_RESOLVER = new Feature(58);
        /// <summary>
        /// This feature provides the name of a class which is called to resolve URIs appearing in an
        /// <code>xsl:import-schema</code> declaration or an <code>import schema</code> declaration in a
        /// query prolog.
        /// </summary>
        public static Feature SCHEMA_URI_RESOLVER_CLASS = new Feature(59);
        /// <summary>
        /// This feature determines whether schema validation is applied when constructing or loading
        /// nodes.
        /// </summary>
        public static Feature SCHEMA_VALIDATION = new Feature(60);
        public static Feature SCHEMA_VALIDATION_MODE = new Feature(61);
        public static Feature SERIALIZER_FACTORY_CLASS = new Feature(62);
        public static Feature SOURCE_PARSER_CLASS = new Feature(63);
        public static Feature SOURCE_RESOLVER_CLASS = new Feature(64);
        public static Feature STABLE_COLLECTION_URI = new Feature(65);
        public static Feature STABLE_UNPARSED_TEXT = new Feature(66);
        public static Feature STANDARD_ERROR_OUTPUT_FILE = new Feature(67);
        public static Feature STREAMABILITY = new Feature(68);
        public static Feature STRICT_STREAMABILITY = new Feature(69);
        public static Feature STREAMING_FALLBACK = new Feature(70);
        public static Feature STRIP_WHITESPACE = new Feature(71);
        public static Feature STYLE_PARSER_CLASS = new Feature(72);
        public static Feature SUPPRESS_EVALUATION_EXPIRY_WARNING = new Feature(73);
        public static Feature SUPPRESS_XPATH_WARNINGS = new Feature(74);
        public static Feature SUPPRESS_XSLT_NAMESPACE_CHECK = new Feature(75);
        public static Feature THRESHOLD_FOR_COMPILING_TYPES = new Feature(76);
        public static Feature TIMING = new Feature(77);
        public static Feature TRACE_EXTERNAL_FUNCTIONS = new Feature(78);
        public static Feature TRACE_LISTENER = new Feature(79);
        public static Feature TRACE_LISTENER_CLASS = new Feature(80);
        public static Feature TRACE_LISTENER_OUTPUT_FILE = new Feature(81);
        public static Feature TRACE_OPTIMIZER_DECISIONS = new Feature(82);
        public static Feature TREE_MODEL = new Feature(83);
        public static Feature TREE_MODEL_NAME = new Feature(84);
        public static Feature UNPARSED_TEXT_URI_RESOLVER = new Feature(85);
        public static Feature UNPARSED_TEXT_URI_RESOLVER_CLASS = new Feature(86);
        public static Feature URI_RESOLVER_CLASS = new Feature(87);
        public static Feature USE_PI_DISABLE_OUTPUT_ESCAPING = new Feature(88);
        public static Feature USE_TYPED_VALUE_CACHE = new Feature(89);
        public static Feature USE_XSI_SCHEMA_LOCATION = new Feature(90);
        public static Feature VALIDATION_COMMENTS = new Feature(91);
        public static Feature VALIDATION_WARNINGS = new Feature(92);
        public static Feature VERSION_WARNING = new Feature(93);
        public static Feature XINCLUDE = new Feature(94);
        public static Feature XML_VERSION = new Feature(95);
        /// <summary>
        /// The string key for this feature, and for XML_PARSER_PROPERTY, ends with "?uri=", unlike
        /// every other key. It is therefore not a complete option name on its own.
        /// </summary>
        public static Feature XML_PARSER_FEATURE = new Feature(96);
        public static Feature XML_PARSER_PROPERTY = new Feature(97);
        public static Feature XQUERY_ALLOW_UPDATE = new Feature(98);
        public static Feature XQUERY_CONSTRUCTION_MODE = new Feature(99);
        public static Feature XQUERY_DEFAULT_ELEMENT_NAMESPACE = new Feature(100);
        public static Feature XQUERY_DEFAULT_FUNCTION_NAMESPACE = new Feature(101);
        public static Feature XQUERY_EMPTY_LEAST = new Feature(102);
        public static Feature XQUERY_INHERIT_NAMESPACES = new Feature(103);
        public static Feature XQUERY_MULTIPLE_MODULE_IMPORTS = new Feature(104);
        public static Feature XQUERY_PRESERVE_BOUNDARY_SPACE = new Feature(105);
        public static Feature XQUERY_PRESERVE_NAMESPACES = new Feature(106);
        public static Feature XQUERY_REQUIRED_CONTEXT_ITEM_TYPE = new Feature(107);
        public static Feature XQUERY_SCHEMA_AWARE = new Feature(108);
        public static Feature XQUERY_STATIC_ERROR_LISTENER_CLASS = new Feature(109);
        public static Feature XQUERY_VERSION = new Feature(110);
        public static Feature XSD_VERSION = new Feature(111);
        /// <summary>
        /// Its string key is "enableAssertions", without the XSLT part of the constant name.
        /// Searching the keys for "xslt" will not find it.
        /// </summary>
        public static Feature XSLT_ENABLE_ASSERTIONS = new Feature(112);
        public static Feature XSLT_INITIAL_MODE = new Feature(113);
        public static Feature XSLT_INITIAL_TEMPLATE = new Feature(114);
        public static Feature XSLT_SCHEMA_AWARE = new Feature(115);
        /// <summary>
        /// Its key is "stylesheetErrorListener", which contains neither "xslt" nor "Class".
        /// </summary>
        public static Feature XSLT_STATIC_ERROR_LISTENER_CLASS = new Feature(116);
        public static Feature XSLT_STATIC_URI_RESOLVER_CLASS = new Feature(117);
        public static Feature XSLT_VERSION = new Feature(118);
        /// <summary>
        /// This feature specifies the maximum number of backtracking steps permitted when evaluating a regular
        /// expression.
        /// </summary>
        public static Feature REGEX_BACKTRACKING_LIMIT = new Feature(119);
        public static Feature XPATH_VERSION_FOR_XSD = new Feature(120);
        public static Feature XPATH_VERSION_FOR_XSLT = new Feature(121);
        public static Feature THRESHOLD_FOR_FUNCTION_INLINING = new Feature(122);
        /// <summary>
        /// This is the threshold that the MONITOR_HOT_SPOT_BYTE_CODE summary refers to as
        /// controlled by a separate feature.
        /// </summary>
        public static Feature THRESHOLD_FOR_HOTSPOT_BYTE_CODE = new Feature(123);
        public static Feature ALLOWED_PROTOCOLS = new Feature(124);
        public static Feature RETAIN_NODE_FOR_DIAGNOSTICS = new Feature(125);
        public static Feature ALLOW_UNRESOLVED_SCHEMA_COMPONENTS = new Feature(126);
        public static Feature ZIP_URI_PATTERN = new Feature(127);
        public static Feature RESOURCE_RESOLVER = new Feature(128);
        public static Feature RESOURCE_RESOLVER_CLASS = new Feature(129);
        /// <summary>
        /// The highest code in use is 130. Every field in this class has a FeatureKeys string
        /// constant with the same name, so adding a feature means adding a matching entry in both
        /// classes, with a code not already taken.
        /// </summary>
        public static Feature ALLOW_IMPLAUSIBLE_EXPRESSIONS = new Feature(130);
    }
}
