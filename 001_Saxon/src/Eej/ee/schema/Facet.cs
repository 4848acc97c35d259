using System;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema {

    /// <summary>
    /// An abstract superclass for the facets that may be used to constrain
    /// a simple type.
    /// <para/>
    /// For a description of facets, see section 4.3 of the XSD Specification.
    /// </summary>
    public abstract class Facet {

        /// <summary>
        /// Set from the fixed attribute in the schema; derived types must not change a fixed facet.
        /// </summary>
        private bool _fixed = false;   // indicates cannot be changed by restriction
        private string message = null;    // the author-supplied message to be output if the assertion fails

        /// <summary>
        /// Get the name of this facet (for use in diagnostics)
        /// </summary>
        /// <returns>the name, for example "length", as a String.</returns>
        public abstract string getName();
        
        /// <summary>
        /// Get the value of this facet
        /// </summary>
        public abstract UnicodeString getValue();

        /// <summary>
        /// Set whether or not this facet is fixed.
        /// </summary>
        public void setFixed(bool @fixed) {
            _fixed = @fixed;
        }

        /// <summary>
        /// Determine whether the value can be changed by a derived type.
        /// </summary>
        /// <returns>true if this facet is fixed.</returns>
        public bool isFixed()
        {
            return _fixed;
        }

        public virtual bool isConstraining() {
            return true;
        }

        public void setMessage(string message) {
            this.message = message;
        }

        public string getMessage() {
            return message;
        }

        public virtual string getConstraintName() {
            // For example "length" gives "cvc-length-valid".
            return "cvc-" + getName() + "-valid";
        }

        /// <summary>
        /// Get the value as a limit (for maxInclusive, minExclusive, etc)
        /// </summary>
        public virtual long toLong() {
            // Parses the raw lexical value, so a non-integer value throws FormatException.
            return long.Parse(getValue().ToString());
        }

        /// <summary>
        /// Check whether this facet (as a constraint on the given type) is allowable according to the rules
        /// in XML Schema.
        /// </summary>
        /// <param name="type">the type whose facet this is</param>
        /// <param name="base">the base type from which it is immediately derived</param>
        /// <param name="compiler">the schema compiler</param>
        /// <exception cref="SchemaException"> if the facet is not allowable.</exception>
        public virtual void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {}

        /// <summary>
        /// Ask whether this facet is newly introduced (that is, is not present in the base type)
        /// </summary>
        /// <param name="base">the base type</param>
        /// <returns>if true, this facet has been introduced in a subtype, and all permissible values must
        /// therefore satisfy it</returns>
        public bool isNewlyIntroduced(SimpleType @base) {
            var id = GetType();
            if (@base is UserSimpleType) {
                // The base facet is found by runtime class, so only a facet of the same class is
                // compared.
                Facet baseFacet = ((UserSimpleType)@base).getFacet(id);
                // Values are compared as strings, so "5" and "05" count as different and the facet
                // is treated as new.
                return baseFacet == null ||
                        !getValue().Equals(baseFacet.getValue());
            } else {
                return true;
            }
        }

        /// <summary>
        /// Test whether a supplied list of atomic values satisfies the constraints implied by the facet
        /// </summary>
        /// <param name="value">the supplied list value</param>
        /// <returns>true if the constraint is satisfied</returns>
        public virtual bool testListValue(AtomicSequence value) {
            // Facets are atomic-only unless overridden; calling this on a list type is a
            // programming error.
            throw new UnsupportedOperationException("The " + getName() + " facet is not applicable to list values");
        }

        /// <summary>
        /// Test whether a supplied list length satisfies the constraints implied by the facet
        /// </summary>
        /// <param name="count">the supplied list length</param>
        /// <returns>true if the constraint is satisfied</returns>
        public virtual bool testLength(int count)
        {
            return true;
        }

        /// <summary>
        /// Test whether a supplied atomic value satisfies the constraints implied by the facet
        /// </summary>
        /// <param name="value">the supplied atomic value</param>
        /// <returns>true if the constraint is satisfied</returns>
        public abstract bool testAtomicValue(AtomicValue value);

        /// <summary>
        /// Get a FunctionItem which, when called, returns the properties of this facet
        /// </summary>
        /// <returns>the function item</returns>
        public abstract FunctionItem getFacetAsFunctionItem();

        /// <summary>
        /// Get the value of the whitespace="primitive" action for this type, if any
        /// </summary>
        /// <returns>the whitespace action; 0 unless overridden</returns>
        public virtual int getWhitespaceAction() {
            return 0;
        }

        /// <summary>
        /// Serialize a facet
        /// </summary>
        /// <param name="serializer">the output destination</param>
        /// <exception cref="SaxonException">if writing to the output destination fails</exception>
        public virtual void serializeFacet(SchemaModelSerializer serializer) {
            serializer.startElement(getName());
            // Each concrete facet must give a value before serialization; otherwise this fails at
            // once.
            if (getValue() == null) {
                throw new NullPointerException("*** Facet " + getName() + " has no value");
            }
            serializer.emitAttribute("value", getValue().ToString());
            if (isFixed()) {
                serializer.emitAttribute("fixed", "true");
            }
            if (message != null) {
                serializer.emitAttribute("message", message);
            }
            if (this is PatternFacet) {
                string flags = ((PatternFacet) this).getFlags();
                if (flags != null && flags.Length != 0) {
                    serializer.emitAttribute("flags", flags);
                }
            }
            serializer.endElement();
        }


        /**
         * Test whether a name is one of the known facet names
         *
         * @param name the name to be tested
         * @param xsdVersion the version of XSD required for the test. Facets not
         *                   present in this version of XSD will not be recognized
         * @return true if the name is recognized as a facet name, false otherwise
         */
        public static bool isFacetName(string name, int xsdVersion) {
            // assertion and explicitTimezone are recognised only for XSD 1.1 (xsdVersion 11);
            // order and distinct are not listed here even though makeFacet accepts them.
            return "assertion".Equals(name) && xsdVersion == 11 ||
                    "enumeration".Equals(name) ||
                    "length".Equals(name) ||
                    "pattern".Equals(name) ||
                    "maxExclusive".Equals(name) ||
                    "minExclusive".Equals(name) ||
                    "maxInclusive".Equals(name) ||
                    "minInclusive".Equals(name) ||
                    "maxLength".Equals(name) ||
                    "minLength".Equals(name) ||
                    "maxScale".Equals(name) ||
                    "minScale".Equals(name) ||
                    "whiteSpace".Equals(name) ||
                    "totalDigits".Equals(name) ||
                    "fractionDigits".Equals(name) ||
                    "explicitTimezone".Equals(name) && xsdVersion == 11;
        }

        /// <summary>
        /// Make an instance of a Facet from the facet name and facet value
        /// </summary>
        /// <param name="name">the facet name, for example "length"</param>
        /// <param name="value">the facet value</param>
        /// <param name="config">the Saxon configuration</param>
        /// <param name="resolver">namespace resolver for resolving QNames, needed for the enumeration facet only</param>
        /// <returns>the Facet</returns>
        /// <exception cref="SchemaException">if the name or value are not valid</exception>
        public static Facet makeFacet(string name, string value, EnterpriseConfiguration config, NamespaceResolver resolver)
        {
            switch (name)
            {
                case "pattern":
                {
                    var f = new PatternFacet(config);
                    f.setValue(value);
                    return f;
                }
                case "enumeration":
                {
                    var f = new EnumerationFacet();
                    f.setValue(value);
                    // Stored now because the QName prefixes can only be resolved later, when the
                    // base type is known.
                    f.setNamespaceContext(resolver);     // needed for QName enumerations
                    return f;
                }
                case "length":
                {
                    var f = new LengthFacet();
                    f.setValue(value);
                    return f;
                }
                case "minLength":
                {
                    var f = new MinLengthFacet();
                    f.setValue(value);
                    return f;
                }
                case "maxLength":
                {
                    var f = new MaxLengthFacet();
                    f.setValue(value);
                    return f;
                }
                case "minInclusive":
                {
                    var f = new MinInclusiveFacet();
                    f.setValue(value);
                    return f;
                }
                case "maxInclusive":
                {
                    var f = new MaxInclusiveFacet();
                    f.setValue(value);
                    return f;
                }
                case "minExclusive":
                {
                    var f = new MinExclusiveFacet();
                    f.setValue(value);
                    return f;
                }
                case "maxExclusive":
                {
                    var f = new MaxExclusiveFacet();
                    f.setValue(value);
                    return f;
                }
                case "totalDigits":
                {
                    var f = new TotalDigitsFacet();
                    f.setValue(value);
                    return f;
                }
                case "fractionDigits":
                {
                    var f = new FractionDigitsFacet();
                    f.setValue(value);
                    return f;
                }
                case "explicitTimezone":
                {
                    var f = new ExplicitTimezoneFacet();
                    f.setValue(value);
                    return f;
                }
                case "whiteSpace":
                {
                    var f = new WhitespaceFacet();
                    f.setValue(value);
                    return f;
                }
                case "order":
                {
                    var f = new OrderFacet();
                    f.setValue(value);
                    return f;
                }
                case "distinct":
                {
                    var f = new DistinctFacet();
                    f.setValue(value);
                    return f;
                }
                default:
                    // The name is matched case-sensitively, so "Pattern" is rejected.
                    throw new SchemaException("Unknown facet: " + name);
            }
        }
    }
}
