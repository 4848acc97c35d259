namespace Saxon.Hej.type
{
    using System.Text.RegularExpressions;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// A converter from strings (xs:string or xs:untypedAtomic values, or plain text being
    /// validated) to values of one atomic type, applying that type's lexical rules.
    /// </summary>
    public abstract class StringConverter : Converter
    {
        protected StringConverter() { }

        protected StringConverter(ConversionRules rules) : base(rules) { }

        /// <summary>Convert a string in the lexical space of the target type; a ValidationFailure if it is not.</summary>
        public abstract ConversionResult convertString(UnicodeString input);

        /// <summary>Check a string against the target type; null if it is valid.</summary>
        public virtual ValidationFailure validate(UnicodeString input) => convertString(input) as ValidationFailure;

        /// <summary>
        /// An atomic value is converted through its string value, so its original type is ignored.
        /// </summary>
        public override ConversionResult convert(AtomicValue input) => convertString(input.getUnicodeStringValue());

        /// <summary>A converter that resolves prefixes with the given resolver (only namespace-sensitive types need one).</summary>
        public virtual StringConverter setNamespaceResolver(NamespaceResolver resolver) => this;

        private static ValidationFailure invalid(UnicodeString input, string type)
        {
            return new ValidationFailure("Cannot convert string " + Err.wrap(input.ToString(), Err.VALUE) + " to " + type);
        }

        public sealed class StringToString : StringConverter
        {
            public static readonly StringToString INSTANCE = new StringToString();

            public override ConversionResult convertString(UnicodeString input) => new StringValue(input);

            /// <summary>
            /// Every string is valid, so validate skips building a value.
            /// </summary>
            public override ValidationFailure validate(UnicodeString input) => null;
        }

        public sealed class StringToUntypedAtomic : StringConverter
        {
            public static readonly StringToUntypedAtomic INSTANCE = new StringToUntypedAtomic();

            public override ConversionResult convertString(UnicodeString input) => new UntypedAtomicValue(input);

            public override ValidationFailure validate(UnicodeString input) => null;
        }

        /// <summary>Accepts "true", "false", "1" and "0", with surrounding whitespace.</summary>
        public sealed class StringToBoolean : StringConverter
        {
            public static readonly StringToBoolean INSTANCE = new StringToBoolean();

            public override ConversionResult convertString(UnicodeString input)
            {
                return BooleanValue.fromString(input);
            }
        }

        public sealed class StringToDecimal : StringConverter
        {
            public static readonly StringToDecimal INSTANCE = new StringToDecimal();

            public override ConversionResult convertString(UnicodeString input) => BigDecimalValue.makeDecimalValue(input, true);
        }

        public sealed class StringToInteger : StringConverter
        {
            public static readonly StringToInteger INSTANCE = new StringToInteger();

            public override ConversionResult convertString(UnicodeString input) => IntegerValue.stringToInteger(input);
        }

        public sealed class StringToFloat : StringConverter
        {
            public StringToFloat(ConversionRules rules) : base(rules) { }

            public override ConversionResult convertString(UnicodeString input)
            {
                try
                {
                    // Parses as a double, then narrows to float. Values outside the float range
                    // become infinity rather than an error.
                    return new FloatValue((float)getConversionRules().getStringToDoubleConverter().stringToNumber(input));
                }
                catch (Saxon.Ejava.lang.NumberFormatException)
                {
                    return invalid(input, "xs:float");
                }
            }
        }

        /// <summary>Any string is a valid xs:anyURI (XSD 1.1); whitespace is collapsed.</summary>
        public sealed class StringToAnyURI : StringConverter
        {
            public StringToAnyURI(ConversionRules rules) : base(rules) { }

            public override ConversionResult convertString(UnicodeString input) => new AnyURIValue(Whitespace.collapseWhitespace(input));
        }

        /// <summary>Parses a lexical QName, resolving its prefix with the namespace resolver.</summary>
        public class StringToQName : StringConverter
        {
            private NamespaceResolver resolver;

            public StringToQName(ConversionRules rules) : base(rules) { }

            public override StringConverter setNamespaceResolver(NamespaceResolver resolver)
            {
                // Returns a copy so that a shared converter is never changed. The resolver is the
                // only per-copy state.
                StringToQName c = (StringToQName)MemberwiseClone();
                c.resolver = resolver;
                return c;
            }

            protected StructuredQName parse(UnicodeString input, out ValidationFailure failure)
            {
                failure = null;
                // Examples: "a:b:c" gives three parts and is invalid, ":b" fails because the empty
                // prefix is not an NCName, and "b" gets the prefix "".
                string s = Whitespace.trim(input).ToString();
                string[] parts = s.Split(':');
                if (parts.Length > 2 || !NameChecker.isValidNCName(parts[parts.Length - 1]) ||
                    (parts.Length == 2 && !NameChecker.isValidNCName(parts[0])))
                {
                    failure = new ValidationFailure("Invalid lexical QName " + Err.wrap(s, Err.VALUE));
                    return null;
                }
                string prefix = parts.Length == 2 ? parts[0] : "";
                // The lexical check comes first, so an ill-formed name reports that error even
                // when there is no namespace context.
                if (resolver == null)
                {
                    failure = new ValidationFailure("Cannot convert " + Err.wrap(s, Err.VALUE) + " to a QName: no namespace context");
                    failure.setErrorCode("FONS0004");
                    return null;
                }
                NamespaceUri uri = resolver.getURIForPrefix(prefix, true);
                if (uri == null)
                {
                    failure = new ValidationFailure("Namespace prefix " + Err.wrap(prefix) + " has not been declared");
                    failure.setErrorCode("FONS0004");
                    return null;
                }
                return new StructuredQName(prefix, uri, parts[parts.Length - 1]);
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                StructuredQName q = parse(input, out ValidationFailure failure);
                return q == null ? failure : new QNameValue(q, BuiltInAtomicType.QNAME);
            }
        }

        /// <summary>
        /// Uses the same QName parsing and prefix rules; only the value class differs.
        /// </summary>
        public sealed class StringToNotation : StringToQName
        {
            public StringToNotation(ConversionRules rules) : base(rules) { }

            public override ConversionResult convertString(UnicodeString input)
            {
                StructuredQName q = parse(input, out ValidationFailure failure);
                return q == null ? failure : new NotationValue(q, BuiltInAtomicType.NOTATION);
            }
        }

        public sealed class StringToHexBinary : StringConverter
        {
            public static readonly StringToHexBinary INSTANCE = new StringToHexBinary();

            public override ConversionResult convertString(UnicodeString input)
            {
                try
                {
                    return new HexBinaryValue(input);
                }
                catch (XPathException e)
                {
                    // Only the message is kept; the exception's error code is not copied.
                    return new ValidationFailure(e.Message);
                }
            }
        }

        public sealed class StringToBase64Binary : StringConverter
        {
            public static readonly StringToBase64Binary INSTANCE = new StringToBase64Binary();

            public override ConversionResult convertString(UnicodeString input)
            {
                try
                {
                    return new Base64BinaryValue(input);
                }
                catch (XPathException e)
                {
                    return new ValidationFailure(e.Message);
                }
            }
        }

        /// <summary>Converts to a type derived from xs:string: normalizes whitespace as the type says, then checks the type's rules.</summary>
        public class StringToStringSubtype : StringConverter
        {
            private readonly AtomicType targetType;
            private readonly int whitespaceAction;

            public StringToStringSubtype(ConversionRules rules, AtomicType targetType) : base(rules)
            {
                this.targetType = targetType;
                whitespaceAction = targetType.getWhitespaceAction();
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                // Whitespace is normalized first, so both checks and the stored value see the
                // normalized form.
                UnicodeString cs = Whitespace.applyWhitespaceNormalization(whitespaceAction, input);
                StringValue sv = new StringValue(cs);
                // The built-in check runs first. The ?? operator calls the target type's own check
                // only if the built-in check passed.
                ValidationFailure f = checkBuiltIn(sv, cs) ?? targetType.validate(sv, cs, getConversionRules());
                // The result carries the target type as its annotation.
                return f ?? (ConversionResult)new StringValue(cs, targetType);
            }

            protected virtual ValidationFailure checkBuiltIn(StringValue value, UnicodeString lexical) => null;
        }

        /// <summary>Converts to a user type derived from a built-in subtype of xs:string, checking the built-in type's rules first.</summary>
        public sealed class StringToDerivedStringSubtype : StringToStringSubtype
        {
            private readonly AtomicType builtInBase;

            public StringToDerivedStringSubtype(ConversionRules rules, AtomicType targetType) : base(rules, targetType)
            {
                // Assumes the built-in base of the target is an atomic type.
                builtInBase = (AtomicType)targetType.getBuiltInBaseType();
            }

            protected override ValidationFailure checkBuiltIn(StringValue value, UnicodeString lexical) =>
                builtInBase.validate(value, lexical, getConversionRules());
        }

        /// <summary>Converts to a derived non-string type: parses with the primitive type's converter, then down-casts.</summary>
        public sealed class StringToNonStringDerivedType : StringConverter
        {
            private readonly StringConverter phaseOne;
            private readonly DownCastingConverter phaseTwo;

            /// <summary>
            /// The rules come from phase two because the base constructor needs them before the
            /// fields are set.
            /// </summary>
            public StringToNonStringDerivedType(StringConverter phaseOne, DownCastingConverter phaseTwo) : base(phaseTwo.getConversionRules())
            {
                this.phaseOne = phaseOne;
                this.phaseTwo = phaseTwo;
            }

            /// <summary>
            /// Builds a new converter instead of changing this one. Phase two is shared, since it
            /// needs no resolver.
            /// </summary>
            public override StringConverter setNamespaceResolver(NamespaceResolver resolver) =>
                new StringToNonStringDerivedType(phaseOne.setNamespaceResolver(resolver), phaseTwo);

            public override ConversionResult convertString(UnicodeString input)
            {
                ConversionResult r = phaseOne.convertString(input);
                // Only an atomic result goes on to the down-cast, together with the original
                // lexical form; a failure is passed through unchanged.
                return r is AtomicValue av ? phaseTwo.convert(av, input) : r;
            }
        }

        /// <summary>Converts to a date/time or duration type with the parser of its value class; a parse error becomes the failure, with its code.</summary>
        public sealed class StringToCalendarOrDuration : StringConverter
        {
            private readonly System.Func<string, AtomicValue> parser;

            public StringToCalendarOrDuration(System.Func<string, AtomicValue> parser)
            {
                this.parser = parser;
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                try
                {
                    // The parser works on a .NET string.
                    return parser(input.ToString());
                }
                catch (XPathException e)
                {
                    ValidationFailure f = new ValidationFailure(e.Message);
                    // Unlike the binary converters, this keeps the error code from the parse
                    // exception.
                    f.setErrorCodeQName(e.getErrorCodeQName());
                    return f;
                }
            }
        }

        /// <summary>Converts to xs:language.</summary>
        public sealed class StringToLanguage : StringConverter
        {
            public static readonly StringToLanguage INSTANCE = new StringToLanguage();
            /// <summary>
            /// One to eight letters, then any number of hyphen-separated groups of one to eight
            /// letters or digits. For example, "en-GB" matches, while "en_GB" and "123" do not.
            /// </summary>
            private static readonly Regex pattern = new Regex("^[a-zA-Z]{1,8}(-[a-zA-Z0-9]{1,8})*$");

            public override ConversionResult convertString(UnicodeString input)
            {
                // Collapsing whitespace first also removes a trailing newline, which the $ anchor
                // would otherwise allow.
                UnicodeString trimmed = Whitespace.collapseWhitespace(input);
                // The failure message shows the input as given, not the collapsed form.
                return pattern.IsMatch(trimmed.ToString()) ? new StringValue(trimmed, BuiltInAtomicType.LANGUAGE) : invalid(input, "xs:language");
            }
        }
    }
}
