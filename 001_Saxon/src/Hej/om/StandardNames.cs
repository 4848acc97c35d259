using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Fixed fingerprints (below the NamePool's first allocated one) for the names of the built-in
    /// XML Schema types, and lookups between them and their expanded names.
    /// </summary>
    public static class StandardNames
    {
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
        public const int XS_NOTATION = 531;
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
        public const int XS_ANY_TYPE = 572;
        public const int XS_ANY_SIMPLE_TYPE = 573;
        public const int XS_ERROR = 575;
        public const int XS_UNTYPED = 630;
        public const int XS_ANY_ATOMIC_TYPE = 631;
        public const int XS_UNTYPED_ATOMIC = 632;
        public const int XS_DAY_TIME_DURATION = 633;
        public const int XS_YEAR_MONTH_DURATION = 634;
        public const int XS_NUMERIC = 635;

        private static readonly Dictionary<int, StructuredQName> names = new Dictionary<int, StructuredQName>();
        private static readonly Dictionary<StructuredQName, int> codes = new Dictionary<StructuredQName, int>();

        static StandardNames()
        {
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
            xs(XS_ANY_URI, "anyURI"); xs(XS_QNAME, "QName"); xs(XS_NOTATION, "NOTATION"); xs(XS_INTEGER, "integer");
            xs(XS_NON_POSITIVE_INTEGER, "nonPositiveInteger"); xs(XS_NEGATIVE_INTEGER, "negativeInteger"); xs(XS_LONG, "long");
            xs(XS_INT, "int"); xs(XS_SHORT, "short"); xs(XS_BYTE, "byte"); xs(XS_NON_NEGATIVE_INTEGER, "nonNegativeInteger");
            xs(XS_POSITIVE_INTEGER, "positiveInteger"); xs(XS_UNSIGNED_LONG, "unsignedLong"); xs(XS_UNSIGNED_INT, "unsignedInt");
            xs(XS_UNSIGNED_SHORT, "unsignedShort"); xs(XS_UNSIGNED_BYTE, "unsignedByte"); xs(XS_NORMALIZED_STRING, "normalizedString");
            xs(XS_TOKEN, "token"); xs(XS_LANGUAGE, "language"); xs(XS_NMTOKEN, "NMTOKEN"); xs(XS_NMTOKENS, "NMTOKENS");
            xs(XS_NAME, "Name"); xs(XS_NCNAME, "NCName"); xs(XS_ID, "ID"); xs(XS_IDREF, "IDREF"); xs(XS_IDREFS, "IDREFS");
            xs(XS_ENTITY, "ENTITY"); xs(XS_ENTITIES, "ENTITIES"); xs(XS_DATE_TIME_STAMP, "dateTimeStamp");
            xs(XS_ANY_TYPE, "anyType"); xs(XS_ANY_SIMPLE_TYPE, "anySimpleType"); xs(XS_ERROR, "error"); xs(XS_UNTYPED, "untyped");
            xs(XS_ANY_ATOMIC_TYPE, "anyAtomicType"); xs(XS_UNTYPED_ATOMIC, "untypedAtomic");
            xs(XS_DAY_TIME_DURATION, "dayTimeDuration"); xs(XS_YEAR_MONTH_DURATION, "yearMonthDuration"); xs(XS_NUMERIC, "numeric");
        }

        /// <summary>The name of a standard fingerprint, or null if the fingerprint is not one.</summary>
        public static StructuredQName getStructuredQName(int fingerprint)
        {
            return names.TryGetValue(fingerprint, out StructuredQName q) ? q : null;
        }

        /// <summary>The standard fingerprint of a name, or -1 if it has none.</summary>
        public static int getFingerprint(NamespaceUri uri, string localName)
        {
            return codes.TryGetValue(new StructuredQName("", uri, localName), out int fp) ? fp : -1;
        }
    }
}
