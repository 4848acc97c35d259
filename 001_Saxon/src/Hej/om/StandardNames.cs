namespace Saxon.Hej.om
{
    using System.Collections.Generic;

    /// <summary>
    /// Fixed fingerprints (below the NamePool's first allocated one) for standard names: the built-in
    /// XML Schema types, the elements of schema documents, and the xml:, xsi: and saxon: names that
    /// schema processing recognizes; and lookups between them and their expanded names.
    /// </summary>
    public static class StandardNames
    {
        /// <summary>
        /// These are const, so their values are copied into every assembly that uses them, and
        /// changing one means rebuilding those users. Values in this run that are left out, such as
        /// 532, have no name, and getStructuredQName returns null for them.
        /// </summary>
        public const int XS_STRING = 513;
        public const int XS_BOOLEAN = 514;
        public const int XS_DECIMAL = 515;
        public const int XS_FLOAT = 516;
        public const int XS_DOUBLE = 517;
        public const int XS_DURATION = 518;
        public const int XS_DATE_TIME = 519;
        public const int XS_TIME = 520;
        public const int XS_DATE = 521;
        public const int XS_G_YEAR_MONTH = 522;
        public const int XS_G_YEAR = 523;
        public const int XS_G_MONTH_DAY = 524;
        public const int XS_G_DAY = 525;
        public const int XS_G_MONTH = 526;
        public const int XS_HEX_BINARY = 527;
        public const int XS_BASE64_BINARY = 528;
        public const int XS_ANY_URI = 529;
        public const int XS_QNAME = 530;
        /// <summary>The type xs:NOTATION (XS_NOTATION is the element xs:notation).</summary>
        public const int XS_NOTATION_TYPE = 531;
        public const int XS_INTEGER = 533;
        public const int XS_NON_POSITIVE_INTEGER = 534;
        public const int XS_NEGATIVE_INTEGER = 535;
        public const int XS_LONG = 536;
        public const int XS_INT = 537;
        public const int XS_SHORT = 538;
        public const int XS_BYTE = 539;
        public const int XS_NON_NEGATIVE_INTEGER = 540;
        public const int XS_POSITIVE_INTEGER = 541;
        public const int XS_UNSIGNED_LONG = 542;
        public const int XS_UNSIGNED_INT = 543;
        public const int XS_UNSIGNED_SHORT = 544;
        public const int XS_UNSIGNED_BYTE = 545;
        public const int XS_NORMALIZED_STRING = 553;
        public const int XS_TOKEN = 554;
        public const int XS_LANGUAGE = 555;
        public const int XS_NMTOKEN = 556;
        public const int XS_NMTOKENS = 557;
        public const int XS_NAME = 558;
        public const int XS_NCNAME = 559;
        public const int XS_ID = 560;
        public const int XS_IDREF = 561;
        public const int XS_IDREFS = 562;
        public const int XS_ENTITY = 563;
        public const int XS_ENTITIES = 564;
        public const int XS_DATE_TIME_STAMP = 565;
        /// <summary>
        /// XS_ERROR at 575 sits just below XS_ALL at 576, where the schema element names begin.
        /// </summary>
        public const int XS_ANY_TYPE = 572;
        public const int XS_ANY_SIMPLE_TYPE = 573;
        public const int XS_ERROR = 575;
        public const int XS_UNTYPED = 630;
        public const int XS_ANY_ATOMIC_TYPE = 631;
        public const int XS_UNTYPED_ATOMIC = 632;
        /// <summary>
        /// These three are registered later in the static constructor than the other types. The
        /// order there does not matter because no other constant shares their values.
        /// </summary>
        public const int XS_DAY_TIME_DURATION = 633;
        public const int XS_YEAR_MONTH_DURATION = 634;
        public const int XS_NUMERIC = 635;

        // Elements of the XML Schema vocabulary (schema documents).
        public const int XS_ALL = 576;
        public const int XS_ALTERNATIVE = 577;
        public const int XS_ANNOTATION = 578;
        public const int XS_ANY = 579;
        public const int XS_ANY_ATTRIBUTE = 580;
        public const int XS_APPINFO = 581;
        public const int XS_ASSERT = 582;
        public const int XS_ATTRIBUTE = 583;
        public const int XS_ATTRIBUTE_GROUP = 584;
        public const int XS_CHOICE = 585;
        public const int XS_COMPLEX_CONTENT = 586;
        public const int XS_COMPLEX_TYPE = 587;
        public const int XS_DEFAULT_OPEN_CONTENT = 588;
        public const int XS_DOCUMENTATION = 589;
        public const int XS_ELEMENT = 590;
        public const int XS_ENUMERATION = 591;
        public const int XS_EXPLICIT_TIMEZONE = 592;
        public const int XS_EXTENSION = 593;
        public const int XS_FIELD = 594;
        public const int XS_FRACTION_DIGITS = 595;
        public const int XS_GROUP = 596;
        public const int XS_IMPORT = 597;
        public const int XS_INCLUDE = 598;
        public const int XS_KEY = 599;
        public const int XS_KEYREF = 600;
        public const int XS_LENGTH = 601;
        public const int XS_LIST = 602;
        public const int XS_MAX_EXCLUSIVE = 603;
        public const int XS_MAX_INCLUSIVE = 604;
        public const int XS_MAX_LENGTH = 605;
        public const int XS_MAX_SCALE = 606;
        public const int XS_MIN_EXCLUSIVE = 607;
        public const int XS_MIN_INCLUSIVE = 608;
        public const int XS_MIN_LENGTH = 609;
        public const int XS_MIN_SCALE = 610;
        public const int XS_NOTATION = 611;
        public const int XS_OPEN_CONTENT = 612;
        public const int XS_OVERRIDE = 613;
        public const int XS_PATTERN = 614;
        public const int XS_REDEFINE = 615;
        public const int XS_RESTRICTION = 616;
        public const int XS_SCHEMA = 617;
        public const int XS_SELECTOR = 618;
        public const int XS_SEQUENCE = 619;
        public const int XS_SIMPLE_CONTENT = 620;
        public const int XS_SIMPLE_TYPE = 621;
        public const int XS_TOTAL_DIGITS = 622;
        public const int XS_UNION = 623;
        /// <summary>
        /// 624 is not used, so it has no name here.
        /// </summary>
        public const int XS_UNIQUE = 625;
        public const int XS_WHITE_SPACE = 626;
        public const int XS_ASSERTION = 627;
        /// <summary>
        /// The XSD_ constants and XS_APP_INFO are aliases with the same values. A switch therefore
        /// cannot use both an alias and its target as case labels.
        /// </summary>
        public const int XS_APP_INFO = XS_APPINFO;
        public const int XSD_ALL = XS_ALL;
        public const int XSD_ANNOTATION = XS_ANNOTATION;
        public const int XSD_ANY = XS_ANY;
        public const int XSD_APP_INFO = XS_APP_INFO;
        public const int XSD_CHOICE = XS_CHOICE;
        public const int XSD_COMPLEX_TYPE = XS_COMPLEX_TYPE;
        public const int XSD_DOCUMENTATION = XS_DOCUMENTATION;
        public const int XSD_FIELD = XS_FIELD;
        public const int XSD_KEYREF = XS_KEYREF;
        public const int XSD_SELECTOR = XS_SELECTOR;
        public const int XSD_SEQUENCE = XS_SEQUENCE;
        public const int XSD_SIMPLE_TYPE = XS_SIMPLE_TYPE;
        public const int XSD_UNIQUE = XS_UNIQUE;

        // Names of XSLT declarations, used as the kinds of symbolic names of components (and, with
        // the fingerprints the factories switch on, fixed among the XSLT element names below).
        public const int XSL_ACCUMULATOR = 131;
        public const int XSL_ATTRIBUTE_SET = 138;
        public const int XSL_FUNCTION = 158;
        public const int XSL_KEY = 169;
        public const int XSL_MODE = 185;
        public const int XSL_PARAM = 199;
        public const int XSL_TEMPLATE = 212;
        public const int XSL_VARIABLE = 218;

        public const int XML_BASE = 385;
        public const int XML_SPACE = 386;
        public const int XML_LANG = 387;
        public const int XML_ID = 388;

        public const int XSI_TYPE = 641;
        public const int XSI_NIL = 642;
        public const int XSI_SCHEMA_LOCATION = 643;
        public const int XSI_NO_NAMESPACE_SCHEMA_LOCATION = 644;

        public const int SAXON_PARAM = 650;
        public const int SAXON_PREPROCESS = 651;
        public const int SAXON_DISTINCT = 652;
        public const int SAXON_ORDER = 653;

        /// <summary>A name that no schema component can have, standing for one whose name was invalid.</summary>
        public static readonly StructuredQName SQ_XS_INVALID_NAME = new StructuredQName("saxon", NamespaceUri.SAXON, "invalid-name");

        /// <summary>The variables bound within a catch clause: err:code, err:description, err:value, ...</summary>
        public static readonly StructuredQName[] errorVariables = makeErrorVariables();

        /// <summary>
        /// Field initializers run in textual order and all before the static constructor body, so
        /// these dictionaries exist by the time it fills them. Any field initializer that reads
        /// them must come after them.
        /// </summary>
        private static readonly Dictionary<int, StructuredQName> names = new Dictionary<int, StructuredQName>();
        private static readonly Dictionary<StructuredQName, int> codes = new Dictionary<StructuredQName, int>();

        /// <summary>
        /// Runs once, before any static member other than a const is first used, so lookups always
        /// see the full tables.
        /// </summary>
        static StandardNames()
        {
            // Registers both directions. A repeated fingerprint silently overwrites its name, and
            // a repeated name leaves only its last fingerprint findable. Every registered constant
            // must therefore be distinct.
            void xs(int fp, string local)
            {
                StructuredQName q = new StructuredQName("xs", NamespaceUri.SCHEMA, local);
                names[fp] = q;
                codes[q] = fp;
            }
            xs(XS_STRING, "string"); xs(XS_BOOLEAN, "boolean"); xs(XS_DECIMAL, "decimal"); xs(XS_FLOAT, "float");
            xs(XS_DOUBLE, "double"); xs(XS_DURATION, "duration"); xs(XS_DATE_TIME, "dateTime"); xs(XS_TIME, "time");
            xs(XS_DATE, "date"); xs(XS_G_YEAR_MONTH, "gYearMonth"); xs(XS_G_YEAR, "gYear"); xs(XS_G_MONTH_DAY, "gMonthDay");
            xs(XS_G_DAY, "gDay"); xs(XS_G_MONTH, "gMonth"); xs(XS_HEX_BINARY, "hexBinary"); xs(XS_BASE64_BINARY, "base64Binary");
            xs(XS_ANY_URI, "anyURI"); xs(XS_QNAME, "QName"); xs(XS_NOTATION_TYPE, "NOTATION"); xs(XS_INTEGER, "integer");
            xs(XS_NON_POSITIVE_INTEGER, "nonPositiveInteger"); xs(XS_NEGATIVE_INTEGER, "negativeInteger"); xs(XS_LONG, "long");
            xs(XS_INT, "int"); xs(XS_SHORT, "short"); xs(XS_BYTE, "byte"); xs(XS_NON_NEGATIVE_INTEGER, "nonNegativeInteger");
            xs(XS_POSITIVE_INTEGER, "positiveInteger"); xs(XS_UNSIGNED_LONG, "unsignedLong"); xs(XS_UNSIGNED_INT, "unsignedInt");
            xs(XS_UNSIGNED_SHORT, "unsignedShort"); xs(XS_UNSIGNED_BYTE, "unsignedByte"); xs(XS_NORMALIZED_STRING, "normalizedString");
            xs(XS_TOKEN, "token"); xs(XS_LANGUAGE, "language"); xs(XS_NMTOKEN, "NMTOKEN"); xs(XS_NMTOKENS, "NMTOKENS");
            xs(XS_NAME, "Name"); xs(XS_NCNAME, "NCName"); xs(XS_ID, "ID"); xs(XS_IDREF, "IDREF"); xs(XS_IDREFS, "IDREFS");
            xs(XS_ENTITY, "ENTITY"); xs(XS_ENTITIES, "ENTITIES"); xs(XS_DATE_TIME_STAMP, "dateTimeStamp");
            xs(XS_ANY_TYPE, "anyType"); xs(XS_ANY_SIMPLE_TYPE, "anySimpleType"); xs(XS_ERROR, "error"); xs(XS_UNTYPED, "untyped");
            xs(XS_ANY_ATOMIC_TYPE, "anyAtomicType"); xs(XS_UNTYPED_ATOMIC, "untypedAtomic");
            foreach ((int fp, string local) in new[] {
                (XS_ALL, "all"), (XS_ALTERNATIVE, "alternative"), (XS_ANNOTATION, "annotation"), (XS_ANY, "any"),
                (XS_ANY_ATTRIBUTE, "anyAttribute"), (XS_APPINFO, "appinfo"), (XS_ASSERT, "assert"), (XS_ATTRIBUTE, "attribute"),
                (XS_ATTRIBUTE_GROUP, "attributeGroup"), (XS_CHOICE, "choice"), (XS_COMPLEX_CONTENT, "complexContent"), (XS_COMPLEX_TYPE, "complexType"),
                (XS_DEFAULT_OPEN_CONTENT, "defaultOpenContent"), (XS_DOCUMENTATION, "documentation"), (XS_ELEMENT, "element"), (XS_ENUMERATION, "enumeration"),
                (XS_EXPLICIT_TIMEZONE, "explicitTimezone"), (XS_EXTENSION, "extension"), (XS_FIELD, "field"), (XS_FRACTION_DIGITS, "fractionDigits"),
                (XS_GROUP, "group"), (XS_IMPORT, "import"), (XS_INCLUDE, "include"), (XS_KEY, "key"),
                (XS_KEYREF, "keyref"), (XS_LENGTH, "length"), (XS_LIST, "list"), (XS_MAX_EXCLUSIVE, "maxExclusive"),
                (XS_MAX_INCLUSIVE, "maxInclusive"), (XS_MAX_LENGTH, "maxLength"), (XS_MAX_SCALE, "maxScale"), (XS_MIN_EXCLUSIVE, "minExclusive"),
                (XS_MIN_INCLUSIVE, "minInclusive"), (XS_MIN_LENGTH, "minLength"), (XS_MIN_SCALE, "minScale"), (XS_NOTATION, "notation"),
                (XS_OPEN_CONTENT, "openContent"), (XS_OVERRIDE, "override"), (XS_PATTERN, "pattern"), (XS_REDEFINE, "redefine"),
                (XS_RESTRICTION, "restriction"), (XS_SCHEMA, "schema"), (XS_SELECTOR, "selector"), (XS_SEQUENCE, "sequence"),
                (XS_SIMPLE_CONTENT, "simpleContent"), (XS_SIMPLE_TYPE, "simpleType"), (XS_TOTAL_DIGITS, "totalDigits"), (XS_UNION, "union"),
                (XS_UNIQUE, "unique"), (XS_WHITE_SPACE, "whiteSpace"), (XS_ASSERTION, "assertion")
            })
            {
                xs(fp, local);
            }
            void add(int fp, string prefix, NamespaceUri uri, string local)
            {
                StructuredQName q = new StructuredQName(prefix, uri, local);
                names[fp] = q;
                codes[q] = fp;
            }
            add(XML_BASE, "xml", NamespaceUri.XML, "base");
            add(XML_SPACE, "xml", NamespaceUri.XML, "space");
            add(XML_LANG, "xml", NamespaceUri.XML, "lang");
            add(XML_ID, "xml", NamespaceUri.XML, "id");
            add(XSI_TYPE, "xsi", NamespaceUri.SCHEMA_INSTANCE, "type");
            add(XSI_NIL, "xsi", NamespaceUri.SCHEMA_INSTANCE, "nil");
            add(XSI_SCHEMA_LOCATION, "xsi", NamespaceUri.SCHEMA_INSTANCE, "schemaLocation");
            add(XSI_NO_NAMESPACE_SCHEMA_LOCATION, "xsi", NamespaceUri.SCHEMA_INSTANCE, "noNamespaceSchemaLocation");
            add(SAXON_PARAM, "saxon", NamespaceUri.SAXON, "param");
            add(SAXON_PREPROCESS, "saxon", NamespaceUri.SAXON, "preprocess");
            add(SAXON_DISTINCT, "saxon", NamespaceUri.SAXON, "distinct");
            add(SAXON_ORDER, "saxon", NamespaceUri.SAXON, "order");
            xs(XS_DAY_TIME_DURATION, "dayTimeDuration"); xs(XS_YEAR_MONTH_DURATION, "yearMonthDuration"); xs(XS_NUMERIC, "numeric");
            // The fixed XSLT names must be registered before the loop below, because that loop
            // relies on names to skip them.
            foreach ((int fp, string local) in new[] {
                (XSL_ACCUMULATOR, "accumulator"), (134, "array"), (135, "array-member"), (XSL_ATTRIBUTE_SET, "attribute-set"),
                (XSL_FUNCTION, "function"), (164, "import-schema"), (XSL_KEY, "key"), (XSL_MODE, "mode"), (XSL_PARAM, "param"),
                (200, "record"), (202, "select"), (209, "switch"), (211, "value-of"), (XSL_TEMPLATE, "template"), (XSL_VARIABLE, "variable")
            })
            {
                add(fp, "xsl", NamespaceUri.XSLT, local);
            }
            // The other XSLT element names take the free fingerprints from 128 upwards.
            int next = 128;
            // Each name takes the lowest unregistered value. "accept" gets 128, "accumulator-rule"
            // 129 and "analyze-string" 130, then "apply-imports" gets 132 because 131 is taken.
            // The last, "with-param", gets 206. Inserting, removing or reordering a name shifts
            // every later fingerprint.
            foreach (string local in ("accept accumulator-rule analyze-string apply-imports apply-templates assert attribute break "
                + "call-template catch character-map choose comment context-item copy copy-of decimal-format document element "
                + "evaluate expose fallback for-each for-each-group fork global-context-item if import include iterate map "
                + "map-entry matching-substring merge merge-action merge-key merge-source message namespace namespace-alias "
                + "next-iteration next-match non-matching-substring number on-completion on-empty on-non-empty otherwise output "
                + "output-character override package perform-sort preserve-space processing-instruction result-document "
                + "sequence sort source-document strip-space stylesheet text transform try use-package when where-populated "
                + "with-param").Split(' '))
            {
                while (names.ContainsKey(next))
                {
                    next++;
                }
                add(next, "xsl", NamespaceUri.XSLT, local);
            }
        }

        private static StructuredQName[] makeErrorVariables()
        {
            NamespaceUri err = NamespaceUri.of("http://www.w3.org/2005/xqt-errors");
            // The order fixes each variable's index in errorVariables: code is at 0, description
            // at 1 and map at 7.
            string[] locals = { "code", "description", "value", "module", "line-number", "column-number", "additional", "map" };
            StructuredQName[] result = new StructuredQName[locals.Length];
            for (int i = 0; i < locals.Length; i++)
            {
                result[i] = new StructuredQName("err", err, locals[i]);
            }
            return result;
        }

        /// <summary>The name of a standard fingerprint, or null if the fingerprint is not one.</summary>
        public static StructuredQName getStructuredQName(int fingerprint)
        {
            // Null for any fingerprint not registered in the static constructor.
            return names.TryGetValue(fingerprint, out StructuredQName q) ? q : null;
        }

        /// <summary>The standard fingerprint of a name, or -1 if it has none.</summary>
        public static int getFingerprint(NamespaceUri uri, string localName)
        {
            // The probe has an empty prefix, while the stored names carry "xs", "xml" and so on. A
            // match therefore depends on StructuredQName equality and hashing ignoring the prefix.
            return codes.TryGetValue(new StructuredQName("", uri, localName), out int fp) ? fp : -1;
        }
    }
}
