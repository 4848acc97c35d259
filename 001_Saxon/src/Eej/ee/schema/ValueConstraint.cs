using System;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.s9api;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.schema;

namespace Saxon.Eej.ee.schema
{
    /**
     * A value constraint (on an element or attribute declaration) can be either
     * default or fixed
     */

    public class ValueConstraint
    {
        /// <summary>
        /// Shared string values handed back by the accessor function, so they are not made again on
        /// every call.
        /// </summary>
        private static readonly StringValue SV_VALUE_CONSTRAINT = new StringValue(Latin1.of("Value Constraint"));
        private static readonly StringValue SV_FIXED = new StringValue(Latin1.of("fixed"));
        private static readonly StringValue SV_DEFAULT = new StringValue(Latin1.of("default"));


        /**
         * Enumeration class representing default versus fixed
         */

        public enum Variety
        {
            DEFAULT, FIXED
        }

        readonly Variety variety;
        UnicodeString lexicalForm;
        /// <summary>
        /// Until makeTypedValue or setValue runs, this holds only an untyped string of the lexical
        /// form, and comparisonHashCode is still 0.
        /// </summary>
        AtomicSequence typedValue;
        int comparisonHashCode;

        /**
         * Create a Value Constraint (default or fixed)
         *
         * @param variety    default or fixed
         * @param lexicalForm the constraint as supplied. This will be a string containing the canonical
         *                   lexical representation of the required value
         */

        public ValueConstraint(Variety variety, UnicodeString lexicalForm)
        {
            this.variety = variety;
            this.lexicalForm = lexicalForm;
            if (lexicalForm != null)
            {
                // This placeholder value has length 1, which the union branch of makeTypedValue
                // relies on.
                typedValue = new StringValue(lexicalForm);
            }
        }

        /**
         * Get the variety of the value constraint (default or fixed)
         *
         * @return Variety.DEFAULT for a default value; Variety.FIXED for a fixed value
         */

        public Variety getVariety()
        {
            return variety;
        }

        /**
         * Get the constraint as supplied, that is, the lexical form of the default or fixed value
         *
         * @return the lexical form of the required value for the declared default or fixed option
         */

        public UnicodeString getLexicalForm()
        {
            return lexicalForm;
        }

        /**
         * Set the lexical form, after normalization
         *
         * @param value the normalized lexical form
         */
        internal void setLexicalForm(UnicodeString value)
        {
            lexicalForm = value;
        }

        /**
         * Get the typed value of the constraint (for the declared type). Available only after calling makeTypeValue
         * or bindDeclaration
         *
         * @return the typed value of the required value for the declared default or fixed option
         */

        public AtomicSequence getValue()
        {
            return typedValue;
        }

        /**
         * Set the typed value. Also sets the hash key which supports ID keys and the identity constraints
         * @param value the typed value of a default or fixed value
         */
        internal void setValue(AtomicSequence value)
        {
            typedValue = value;
            // The hash is recomputed with every typed value, so matches and testFixedValue can
            // reject most unequal values cheaply before a full comparison.
            comparisonHashCode = SimpleTypeComparison.getInstance().hash(value);
        }

        /**
         * Test whether a supplied value conforms to this value constraint
         *
         * @param supplied a value supplied for an element or attribute with this value constraint
         * @return true if the supplied value is acceptable
         */

        public bool matches(AtomicSequence supplied)
        {
            // Equal values must give equal hashes under SimpleTypeComparison, so the hash test
            // only short-cuts the unequal case before the full equality test.
            return SimpleTypeComparison.getInstance().hash(supplied) == comparisonHashCode &&
                   SimpleTypeComparison.getInstance().equal(typedValue, supplied);
        }

        /**
         * Get a function item allowing access to the components of the ValueConstraint as an XDM map
         *
         * @return an accessor function
         */

        public Sequence asFunction() {
            // Keys not listed give an empty sequence; "value" falls back to the lexical form when
            // no typed value is present.
            return SchemaStructure.accessorFunction((arg) => {
                string part   = arg.head().getStringValue();
                switch (part) {
                    case "class":
                        return SV_VALUE_CONSTRAINT;
                    case "variety":
                        return variety == Variety.FIXED ? SV_FIXED : SV_DEFAULT;
                    case "value":
                        return (Sequence)(getValue() == null ? new StringValue(getLexicalForm()) : getValue());
                    case "lexical form":
                        return new StringValue(getLexicalForm());
                    default:
                        return EmptySequence.INSTANCE;
                }
            });
        }

        /**
         * Make a typed value. As well as setting the typed value, this partially validates
         * the value against the simple type used as its content, and does normalization of
         * the lexical form.
         * If there is a static error, the error will be reported to the schema compiler and
         * false is returned.
         *
         * @param compiler the schema compiler, used for reporting errors
         * @param stype    the simple type of the element or attribute
         * @param resolver                a namespace resolver context the resolving of namespace prefixes, for namespace-sensitive types
         * @param loc      a location to be used for reporting of any errors
         * @return true if the value is successfully validated against the type, false if it fails the check or if an error
         *         occurs
         */

        internal bool makeTypedValue(SchemaCompiler compiler,
                                     SimpleType stype, NamespaceResolver resolver, Location loc) {
            // Whitespace is normalized by the declared type's rule before validation, and the
            // stored lexical form is replaced by the normalized one.
            lexicalForm = Whitespace.applyWhitespaceNormalization(stype.getWhitespaceAction(), lexicalForm);
            ConversionRules rules = compiler.getConfiguration().getConversionRules();
            ValidationFailure err = stype.validateContent(lexicalForm, resolver, rules);
            if (err != null) {
                string lfs = Err.wrap(lexicalForm, Err.VALUE);
                compiler.error((variety == Variety.FIXED ? "Fixed" : "Default") +
                                " value " + Err.wrap(lfs) +
                                " does not not conform to the declared type: " + err.getMessage(), loc);
                return false;
            }

            try {
                // The order matters: the namespace-sensitive case must come first, since only that
                // branch passes the resolver into getTypedValue.
                if (stype.isNamespaceSensitive()) {
                    setValue(stype.getTypedValue(lexicalForm, resolver, rules));
                } else if (stype.isAtomicType()) {
                    StringValue val = new StringValue(lexicalForm);
                    setValue(Converter.convert(val, (AtomicType) stype, rules));
                } else if (stype is AnySimpleType) {
                    setValue(new StringValue(lexicalForm));
                    // For a union (or list among its members) we know the member types can't use namespaces
                } else if (getValue().getLength() == 1) {
                    setValue(stype.getTypedValue(lexicalForm, null, rules));
                }
                return true;
            } catch (XPathException e) {
                compiler.error(e.Message, loc);
                return false;
            }
        }

        /**
         * Test the value supplied for a fixed attribute or element (which must of course
         * have the correct simple type) against the fixed value
         *
         * @param config   the configuration
         * @param value    the supplied value
         * @param type     the simple (attribute) or complex (element) type
         * @param resolver used to resolve namespace prefixes if necessary
         * @return true if the two values are considered equal
         */

        public bool testFixedValue(Configuration config, UnicodeString value, SimpleType type, NamespaceResolver resolver){
            // A default value puts no limit on the supplied value, so only a fixed constraint is
            // tested.
            if (variety != Variety.FIXED) {
                return true;
            }
            // The supplied text is typed with the instance's own type, so the values are compared
            // by value, not by their lexical form.
            AtomicSequence supplied = type.getTypedValue(value, resolver, config.getConversionRules());
            SimpleTypeComparison comparer = SimpleTypeComparison.getInstance();
            return comparer.hash(supplied) == comparisonHashCode && comparer.equal(supplied, getValue());
        }

        public void serialize(SchemaModelSerializer serializer) {
            serializer.startElement(variety == Variety.FIXED ? "fixed" : "default");
            serializer.emitAttribute("lexicalForm", getLexicalForm().ToString());
            serializer.emitTypedValue(getValue());
            serializer.endElement();
        }
    }
}
