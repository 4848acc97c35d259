namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// One of the built-in atomic types of XML Schema and XPath (xs:string, xs:integer, xs:untypedAtomic,
    /// ...), each a single static instance identified by its standard fingerprint.
    /// </summary>
    public sealed class BuiltInAtomicType : AtomicType
    {
        /// <summary>
        /// Declared before the type fields because static initializers run in textual order and
        /// make() writes into this map. Placed below them, it would still be null when the first
        /// make() runs.
        /// </summary>
        private static readonly Dictionary<int, BuiltInAtomicType> byFingerprint = new Dictionary<int, BuiltInAtomicType>();

        private readonly int fingerprint;
        private readonly SchemaType baseType;
        private readonly string alphaCode;
        private readonly bool ordered;
        private readonly UType uType;
        private StringConverter stringConverter;

        /// <summary>
        /// Each type must be declared after its base type, because a base declared further down
        /// would still be null when this line runs. For example, INTEGER uses DECIMAL and BYTE uses
        /// SHORT.
        /// </summary>
        public static readonly BuiltInAtomicType ANY_ATOMIC = make(StandardNames.XS_ANY_ATOMIC_TYPE, AnySimpleType.INSTANCE, "A", true, UType.ANY_ATOMIC);
        public static readonly BuiltInAtomicType STRING = make(StandardNames.XS_STRING, ANY_ATOMIC, "AS", true, UType.STRING);
        public static readonly BuiltInAtomicType BOOLEAN = make(StandardNames.XS_BOOLEAN, ANY_ATOMIC, "AB", true, UType.BOOLEAN);
        /// <summary>
        /// The false flag marks the types that are not ordered for lt and gt: xs:duration, the five
        /// Gregorian types, xs:QName and xs:NOTATION.
        /// </summary>
        public static readonly BuiltInAtomicType DURATION = make(StandardNames.XS_DURATION, ANY_ATOMIC, "AR", false, UType.DURATION);
        public static readonly BuiltInAtomicType DATE_TIME = make(StandardNames.XS_DATE_TIME, ANY_ATOMIC, "AM", true, UType.DATE_TIME);
        public static readonly BuiltInAtomicType DATE = make(StandardNames.XS_DATE, ANY_ATOMIC, "AA", true, UType.DATE);
        public static readonly BuiltInAtomicType TIME = make(StandardNames.XS_TIME, ANY_ATOMIC, "AT", true, UType.TIME);
        public static readonly BuiltInAtomicType G_YEAR_MONTH = make(StandardNames.XS_G_YEAR_MONTH, ANY_ATOMIC, "AH", false, UType.G_YEAR_MONTH);
        public static readonly BuiltInAtomicType G_MONTH = make(StandardNames.XS_G_MONTH, ANY_ATOMIC, "AI", false, UType.G_MONTH);
        public static readonly BuiltInAtomicType G_MONTH_DAY = make(StandardNames.XS_G_MONTH_DAY, ANY_ATOMIC, "AJ", false, UType.G_MONTH_DAY);
        public static readonly BuiltInAtomicType G_YEAR = make(StandardNames.XS_G_YEAR, ANY_ATOMIC, "AG", false, UType.G_YEAR);
        public static readonly BuiltInAtomicType G_DAY = make(StandardNames.XS_G_DAY, ANY_ATOMIC, "AK", false, UType.G_DAY);
        public static readonly BuiltInAtomicType HEX_BINARY = make(StandardNames.XS_HEX_BINARY, ANY_ATOMIC, "AX", true, UType.HEX_BINARY);
        public static readonly BuiltInAtomicType BASE64_BINARY = make(StandardNames.XS_BASE64_BINARY, ANY_ATOMIC, "A2", true, UType.BASE64_BINARY);
        public static readonly BuiltInAtomicType ANY_URI = make(StandardNames.XS_ANY_URI, ANY_ATOMIC, "AU", true, UType.ANY_URI);
        public static readonly BuiltInAtomicType QNAME = make(StandardNames.XS_QNAME, ANY_ATOMIC, "AQ", false, UType.QNAME);
        public static readonly BuiltInAtomicType NOTATION = make(StandardNames.XS_NOTATION_TYPE, ANY_ATOMIC, "AN", false, UType.NOTATION);
        public static readonly BuiltInAtomicType UNTYPED_ATOMIC = make(StandardNames.XS_UNTYPED_ATOMIC, ANY_ATOMIC, "AZ", true, UType.UNTYPED_ATOMIC);
        public static readonly BuiltInAtomicType DECIMAL = make(StandardNames.XS_DECIMAL, ANY_ATOMIC, "AD", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType FLOAT = make(StandardNames.XS_FLOAT, ANY_ATOMIC, "AF", true, UType.FLOAT);
        public static readonly BuiltInAtomicType DOUBLE = make(StandardNames.XS_DOUBLE, ANY_ATOMIC, "AO", true, UType.DOUBLE);
        public static readonly BuiltInAtomicType INTEGER = make(StandardNames.XS_INTEGER, DECIMAL, "ADI", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType NON_POSITIVE_INTEGER = make(StandardNames.XS_NON_POSITIVE_INTEGER, INTEGER, "ADIN", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType NEGATIVE_INTEGER = make(StandardNames.XS_NEGATIVE_INTEGER, NON_POSITIVE_INTEGER, "ADINN", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType LONG = make(StandardNames.XS_LONG, INTEGER, "ADIL", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType INT = make(StandardNames.XS_INT, LONG, "ADILI", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType SHORT = make(StandardNames.XS_SHORT, INT, "ADILIS", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType BYTE = make(StandardNames.XS_BYTE, SHORT, "ADILISB", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType NON_NEGATIVE_INTEGER = make(StandardNames.XS_NON_NEGATIVE_INTEGER, INTEGER, "ADIP", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType POSITIVE_INTEGER = make(StandardNames.XS_POSITIVE_INTEGER, NON_NEGATIVE_INTEGER, "ADIPP", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType UNSIGNED_LONG = make(StandardNames.XS_UNSIGNED_LONG, NON_NEGATIVE_INTEGER, "ADIPL", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType UNSIGNED_INT = make(StandardNames.XS_UNSIGNED_INT, UNSIGNED_LONG, "ADIPLI", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType UNSIGNED_SHORT = make(StandardNames.XS_UNSIGNED_SHORT, UNSIGNED_INT, "ADIPLIS", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType UNSIGNED_BYTE = make(StandardNames.XS_UNSIGNED_BYTE, UNSIGNED_SHORT, "ADIPLISB", true, UType.DECIMAL);
        public static readonly BuiltInAtomicType YEAR_MONTH_DURATION = make(StandardNames.XS_YEAR_MONTH_DURATION, DURATION, "ARY", true, UType.DURATION);
        public static readonly BuiltInAtomicType DAY_TIME_DURATION = make(StandardNames.XS_DAY_TIME_DURATION, DURATION, "ARD", true, UType.DURATION);
        public static readonly BuiltInAtomicType NORMALIZED_STRING = make(StandardNames.XS_NORMALIZED_STRING, STRING, "ASN", true, UType.STRING);
        public static readonly BuiltInAtomicType TOKEN = make(StandardNames.XS_TOKEN, NORMALIZED_STRING, "ASNT", true, UType.STRING);
        public static readonly BuiltInAtomicType LANGUAGE = make(StandardNames.XS_LANGUAGE, TOKEN, "ASNTL", true, UType.STRING);
        public static readonly BuiltInAtomicType NAME = make(StandardNames.XS_NAME, TOKEN, "ASNTN", true, UType.STRING);
        public static readonly BuiltInAtomicType NMTOKEN = make(StandardNames.XS_NMTOKEN, TOKEN, "ASNTK", true, UType.STRING);
        public static readonly BuiltInAtomicType NCNAME = make(StandardNames.XS_NCNAME, NAME, "ASNTNC", true, UType.STRING);
        public static readonly BuiltInAtomicType ID = make(StandardNames.XS_ID, NCNAME, "ASNTNCI", true, UType.STRING);
        public static readonly BuiltInAtomicType IDREF = make(StandardNames.XS_IDREF, NCNAME, "ASNTNCR", true, UType.STRING);
        public static readonly BuiltInAtomicType ENTITY = make(StandardNames.XS_ENTITY, NCNAME, "ASNTNCE", true, UType.STRING);
        public static readonly BuiltInAtomicType DATE_TIME_STAMP = make(StandardNames.XS_DATE_TIME_STAMP, DATE_TIME, "AMP", true, UType.DATE_TIME);

        private BuiltInAtomicType(int fingerprint, SchemaType baseType, string alphaCode, bool ordered, UType uType)
        {
            this.fingerprint = fingerprint;
            this.baseType = baseType;
            this.alphaCode = alphaCode;
            this.ordered = ordered;
            this.uType = uType;
        }

        private static BuiltInAtomicType make(int fp, SchemaType baseType, string code, bool ordered, UType uType)
        {
            BuiltInAtomicType t = new BuiltInAtomicType(fp, baseType, code, ordered, uType);
            byFingerprint[fp] = t;
            return t;
        }

        /// <summary>The built-in atomic type with a given fingerprint, or null.</summary>
        public static BuiltInAtomicType getSchemaType(int fingerprint)
        {
            // Unknown fingerprints, including those of non-atomic types, give null.
            return byFingerprint.TryGetValue(fingerprint, out BuiltInAtomicType t) ? t : null;
        }

        public int getFingerprint() => fingerprint;

        public string getName() => getStructuredQName().getLocalPart();

        public NamespaceUri getTargetNamespace() => NamespaceUri.SCHEMA;

        public StructuredQName getStructuredQName() => StandardNames.getStructuredQName(fingerprint);

        public StructuredQName getTypeName() => getStructuredQName();

        public string getEQName() => getStructuredQName().getEQName();

        public string getDisplayName() => "xs:" + getName();

        public string getDescription() => getDisplayName();

        public bool isAnonymousType() => false;

        public bool isComplexType() => false;

        public bool isSimpleType() => true;

        public bool isAtomicType() => true;

        public bool isListType() => false;

        public bool isUnionType() => false;

        public bool isPlainType() => true;

        public bool isBuiltInType() => true;

        public bool isIdType() => fingerprint == StandardNames.XS_ID;

        public bool isIdRefType() => fingerprint == StandardNames.XS_IDREF;

        public bool isAbstract() => fingerprint == StandardNames.XS_NOTATION_TYPE || fingerprint == StandardNames.XS_ANY_ATOMIC_TYPE;

        public bool isNamespaceSensitive() => fingerprint == StandardNames.XS_QNAME || fingerprint == StandardNames.XS_NOTATION_TYPE;

        /// <summary>True for the primitive types of XPath: those of XML Schema plus xs:integer, xs:untypedAtomic and xs:anyAtomicType.</summary>
        public bool isPrimitiveType()
        {
            // Types whose direct base is xs:anyAtomicType count as primitive, plus
            // xs:anyAtomicType itself and xs:integer. So the walk in primitive() stops at
            // xs:integer rather than xs:decimal.
            return baseType == ANY_ATOMIC || this == ANY_ATOMIC || this == INTEGER;
        }

        /// <summary>True if values of the type can be compared with lt and gt (optimistic: also if some of them can).</summary>
        public bool isOrdered(bool optimistic) => ordered || (optimistic && (this == DURATION || this == ANY_ATOMIC));

        public string getBasicAlphaCode() => alphaCode;

        public Genre getGenre() => Genre.ATOMIC;

        public PlainType getAtomizedItemType() => this;

        public UType getUType() => uType;

        public SchemaType getBaseType() => baseType;

        public SchemaType getBuiltInBaseType() => this;

        /// <summary>The fingerprint of the primitive type (xs:integer counts as primitive).</summary>
        public int getPrimitiveType() => primitive().getFingerprint();

        public ItemType getPrimitiveItemType() => primitive();

        /// <summary>
        /// Walks up the base types to the first primitive one: xs:byte goes through short, int and
        /// long and stops at integer.
        /// </summary>
        private BuiltInAtomicType primitive()
        {
            BuiltInAtomicType t = this;
            while (!t.isPrimitiveType())
            {
                t = (BuiltInAtomicType)t.baseType;
            }
            return t;
        }

        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        public int getBlock() => 0;

        public int getRedefinitionLevel() => 0;

        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;

        public bool isSameType(SchemaType other) => other == this;

        public bool isZeroLength() => false;

        public void checkTypeDerivationIsOK(SchemaType type, int block) => BuiltInType.checkDerivation(this, type, block);

        public IList<PlainType> getPlainMemberTypes() => new List<PlainType> { this };

        /// <summary>The priority of a match pattern for this type: -0.5 for xs:anyAtomicType, rising towards 0.5 with each level of derivation below it.</summary>
        public double getDefaultPriority()
        {
            if (this == ANY_ATOMIC)
            {
                return -0.5;
            }
            // Halves once per level of derivation below xs:anyAtomicType. xs:string (one level)
            // gets 0.5 - 0.5 = 0. xs:integer (two levels, via xs:decimal) gets 0.25. xs:byte (six
            // levels) gets 0.5 - 1/64 = 0.484375.
            double d = 1.0;
            for (SchemaType t = this; t != ANY_ATOMIC; t = t.getBaseType())
            {
                d *= 0.5;
            }
            return 0.5 - d;
        }

        public string toExportString() => getEQName();

        public int getWhitespaceAction()
        {
            if (fingerprint == StandardNames.XS_STRING)
            {
                return Whitespace.PRESERVE;
            }
            // Only xs:string preserves and only xs:normalizedString replaces. Every other built-in
            // atomic type, whether string-derived or not, collapses.
            return fingerprint == StandardNames.XS_NORMALIZED_STRING ? Whitespace.REPLACE : Whitespace.COLLAPSE;
        }

        /// <summary>True if the type is this one or derived from it.</summary>
        public bool isSubTypeOf(BuiltInAtomicType other)
        {
            for (SchemaType t = this; t != null; t = t.getBaseType())
            {
                if (t == other)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if an item is an atomic value whose type is this one or derived from it.</summary>
        public bool matches(Item item)
        {
            // Nodes, functions and other non-atomic items never match.
            if (!(item is AtomicValue av))
            {
                return false;
            }
            // Starts from the value's own type, so an xs:int value matches INTEGER, DECIMAL and
            // ANY_ATOMIC.
            for (SchemaType t = av.getItemType(); t != null; t = t.getBaseType())
            {
                if (t == this)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Check at compile time that an expression giving the content of an element of a simple
        /// type can be valid: it must construct no child elements (the expression checks its own content).
        /// The content of an attribute is atomized, so any expression may give it.</summary>
        public static void analyzeContentExpression(SimpleType simpleType, expr.Expression expression, int kind)
        {
            // Content of any other node kind is left unchecked.
            if (kind == Type.ELEMENT)
            {
                expression.checkPermittedContents(simpleType, true);
            }
        }

        /// <summary>True for item types whose values compare as strings under the codepoint collation: xs:string and its subtypes, xs:anyURI, xs:untypedAtomic.</summary>
        public static bool isStringLike(ItemType type)
        {
            // The subtype walk also covers xs:token, xs:ID and the other string-derived types.
            return type is BuiltInAtomicType t && (t.isSubTypeOf(STRING) || t == ANY_URI || t == UNTYPED_ATOMIC);
        }

        public StringConverter getStringConverter(ConversionRules rules)
        {
            if (stringConverter != null)
            {
                return stringConverter;
            }
            StringConverter c;
            switch (fingerprint)
            {
                case StandardNames.XS_STRING:
                    c = StringConverter.StringToString.INSTANCE;
                    break;
                case StandardNames.XS_UNTYPED_ATOMIC:
                    c = StringConverter.StringToUntypedAtomic.INSTANCE;
                    break;
                case StandardNames.XS_BOOLEAN:
                    c = StringConverter.StringToBoolean.INSTANCE;
                    break;
                case StandardNames.XS_DECIMAL:
                    c = StringConverter.StringToDecimal.INSTANCE;
                    break;
                case StandardNames.XS_INTEGER:
                    c = StringConverter.StringToInteger.INSTANCE;
                    break;
                case StandardNames.XS_FLOAT:
                    // The float, double, QName and NOTATION converters are returned directly and
                    // never stored in the field, so each call builds them from the rules it
                    // passes.
                    return new StringConverter.StringToFloat(rules);
                case StandardNames.XS_DOUBLE:
                    return rules.getStringToDoubleConverter();
                case StandardNames.XS_ANY_URI:
                    c = new StringConverter.StringToAnyURI(rules);
                    break;
                case StandardNames.XS_QNAME:
                    return new StringConverter.StringToQName(rules);
                case StandardNames.XS_NOTATION_TYPE:
                    return new StringConverter.StringToNotation(rules);
                case StandardNames.XS_HEX_BINARY:
                    c = StringConverter.StringToHexBinary.INSTANCE;
                    break;
                case StandardNames.XS_BASE64_BINARY:
                    c = StringConverter.StringToBase64Binary.INSTANCE;
                    break;
                case StandardNames.XS_LANGUAGE:
                    c = StringConverter.StringToLanguage.INSTANCE;
                    break;
                case StandardNames.XS_DATE_TIME:
                    c = new StringConverter.StringToCalendarOrDuration(DateTimeValue.parseDateTime);
                    break;
                case StandardNames.XS_DATE_TIME_STAMP:
                    // Parses the text as an xs:dateTime first, then down-casts the result to
                    // xs:dateTimeStamp.
                    c = new StringConverter.StringToNonStringDerivedType(DATE_TIME.getStringConverter(rules), new Converter.DownCastingConverter(this, rules));
                    break;
                case StandardNames.XS_DATE:
                    c = new StringConverter.StringToCalendarOrDuration(DateValue.parseDate);
                    break;
                case StandardNames.XS_TIME:
                    c = new StringConverter.StringToCalendarOrDuration(TimeValue.parseTime);
                    break;
                case StandardNames.XS_G_YEAR:
                    c = new StringConverter.StringToCalendarOrDuration(GYearValue.parseGYear);
                    break;
                case StandardNames.XS_G_YEAR_MONTH:
                    c = new StringConverter.StringToCalendarOrDuration(GYearMonthValue.parseGYearMonth);
                    break;
                case StandardNames.XS_G_MONTH:
                    c = new StringConverter.StringToCalendarOrDuration(GMonthValue.parseGMonth);
                    break;
                case StandardNames.XS_G_MONTH_DAY:
                    c = new StringConverter.StringToCalendarOrDuration(GMonthDayValue.parseGMonthDay);
                    break;
                case StandardNames.XS_G_DAY:
                    c = new StringConverter.StringToCalendarOrDuration(GDayValue.parseGDay);
                    break;
                case StandardNames.XS_DURATION:
                    c = new StringConverter.StringToCalendarOrDuration(DurationValue.parseDuration);
                    break;
                case StandardNames.XS_DAY_TIME_DURATION:
                    c = new StringConverter.StringToCalendarOrDuration(DayTimeDurationValue.parseDayTimeDuration);
                    break;
                case StandardNames.XS_YEAR_MONTH_DURATION:
                    c = new StringConverter.StringToCalendarOrDuration(YearMonthDurationValue.parseYearMonthDuration);
                    break;
                default:
                    // Reached by string subtypes other than xs:language, by integer subtypes, and
                    // by xs:anyAtomicType. xs:anyAtomicType has no string conversion and so
                    // throws.
                    if (isSubTypeOf(STRING))
                    {
                        c = new StringConverter.StringToStringSubtype(rules, this);
                    }
                    else if (isSubTypeOf(INTEGER))
                    {
                        c = new StringConverter.StringToNonStringDerivedType(
                            StringConverter.StringToInteger.INSTANCE, new Converter.DownCastingConverter(this, rules));
                    }
                    else
                    {
                        throw new UnsupportedOperationException("No conversion from string to " + getDisplayName());
                    }
                    break;
            }
            stringConverter = c;
            return c;
        }

        /// <summary>
        /// Check a value of this type's primitive type against the constraints this type adds
        /// (integer ranges, name syntax, whitespace rules); null if it is valid.
        /// </summary>
        public ValidationFailure validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules)
        {
            // A primitive type adds no constraint beyond its own lexical space, so every value of
            // it passes.
            if (isPrimitiveType())
            {
                return null;
            }
            if (isSubTypeOf(INTEGER))
            {
                // Relies on the primitive value of an integer subtype being an IntegerValue. The
                // range is checked on its big-integer form, so 300 for xs:byte gives "Value 300 is
                // out of range for the type xs:byte".
                IntegerValue iv = (IntegerValue)primValue;
                return IntegerValue.checkBigRange(iv.asBigInteger(), this) ? null
                    : new ValidationFailure("Value " + iv.getStringValue() + " is out of range for the type " + getDisplayName());
            }
            // An xs:dateTimeStamp must carry a timezone; a dateTime without one fails.
            if (this == DATE_TIME_STAMP && !((CalendarValue)primValue).hasTimezone())
            {
                return new ValidationFailure("The value " + primValue.getStringValue() + " is not a valid xs:dateTimeStamp: it has no timezone");
            }
            // A day-time duration must have zero months, and a year-month duration zero seconds
            // and nanoseconds. A duration of P1M fails for xs:dayTimeDuration, and one of PT1S
            // fails for xs:yearMonthDuration.
            if ((this == DAY_TIME_DURATION && ((DurationValue)primValue).signedMonths() != 0) ||
                (this == YEAR_MONTH_DURATION && (((DurationValue)primValue).signedSeconds() != 0 || ((DurationValue)primValue).signedNanoseconds() != 0)))
            {
                return new ValidationFailure("The value " + primValue.getStringValue() + " is not a valid " + getDisplayName());
            }
            if (isSubTypeOf(STRING))
            {
                UnicodeString s = primValue.getUnicodeStringValue();
                return isValidString(s) ? null
                    : new ValidationFailure("The value '" + s + "' is not a valid " + getDisplayName());
            }
            return null;
        }

        /// <summary>
        /// Each level of the string hierarchy adds a rule. normalizedString bans tab, CR and LF.
        /// token also bans leading, trailing and doubled spaces. The rest add name or language
        /// syntax. " a" is a valid normalizedString but not a token.
        /// </summary>
        private bool isValidString(UnicodeString s)
        {
            if (this == STRING)
            {
                return true;
            }
            long n = s.length();
            for (long i = 0; i < n; i++)
            {
                int c = s.codePointAt(i);
                if (c == '\t' || c == '\n' || c == '\r')
                {
                    return false;
                }
            }
            if (this == NORMALIZED_STRING)
            {
                return true;
            }
            string str = s.ToString();
            // Only the space character is left to check here, as tab, CR and LF were rejected
            // above.
            if (str.StartsWith(" ") || str.EndsWith(" ") || str.Contains("  "))
            {
                return false;
            }
            if (this == TOKEN)
            {
                return true;
            }
            if (this == LANGUAGE)
            {
                return StringConverter.StringToLanguage.INSTANCE.validate(s) == null;
            }
            if (this == NMTOKEN || this == NAME)
            {
                return isValidName(s, this == NMTOKEN);
            }
            // NCName, ID, IDREF and ENTITY all end up at this check.
            return NameChecker.isValidNCName(str);
        }

        private static bool isValidName(UnicodeString s, bool anyStart)
        {
            // The empty string is never a valid Name or NMTOKEN.
            long n = s.length();
            if (n == 0)
            {
                return false;
            }
            for (long i = 0; i < n; i++)
            {
                int c = s.codePointAt(i);
                // The conditional binds looser than &&, so only the first character needs an
                // NCName start character, and only when anyStart is false. A colon passes at any
                // position. "1a" is thus an NMTOKEN but not a Name.
                if (c != ':' && !(i == 0 && !anyStart ? NameChecker.isNCNameStartChar(c) : NameChecker.isNCNameChar(c)))
                {
                    return false;
                }
            }
            return true;
        }

        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            if (isNamespaceSensitive())
            {
                // QName and NOTATION values cannot be resolved without in-scope namespaces, so
                // without a resolver validation reports a failure instead of converting.
                if (nsResolver == null)
                {
                    return new ValidationFailure("Cannot validate a " + getDisplayName() + " without a namespace resolver");
                }
                converter = converter.setNamespaceResolver(nsResolver);
            }
            return converter.validate(value);
        }

        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            if (isNamespaceSensitive())
            {
                converter = converter.setNamespaceResolver(resolver);
            }
            return converter.convertString(value).asAtomic();
        }

        public AtomicSequence atomize(NodeInfo node)
        {
            // Namespaces are looked up only for QName and NOTATION, taken from the node's in-scope
            // namespaces.
            NamespaceResolver resolver = isNamespaceSensitive() ? node.getAllNamespaces() : null;
            // A nilled element atomizes to the empty sequence, not to an empty string value.
            return node.isNilled() ? AtomicArray.EMPTY_ATOMIC_ARRAY : getTypedValue(node.getUnicodeStringValue(), resolver, ConversionRules.DEFAULT);
        }

        public override string ToString() => getDisplayName();

        public SequenceType one() => SequenceType.one(this);

        public SequenceType oneOrMore() => SequenceType.oneOrMore(this);

        public SequenceType zeroOrMore() => SequenceType.zeroOrMore(this);
    }
}
