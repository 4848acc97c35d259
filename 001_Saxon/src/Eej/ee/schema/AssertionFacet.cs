/*
 * Adapts an Assertion to the simple-type facet interface, named "assertion" and reporting
 * constraint cvc-assertions-valid. The inherited one-argument tests throw, because evaluation
 * needs conversion rules; the overloads that take ConversionRules delegate to
 * Assertion.testSimple. Serialization wraps the assertion's own element in an assert element, and
 * the function item exposes that assertion's accessor under "value".
 */
using System;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;


namespace Saxon.Eej.ee.schema
{
    public class AssertionFacet : Facet
    {

        /// <summary>
        /// The wrapped assertion, which supplies the facet's text, its evaluation and its
        /// serialized form.
        /// </summary>
        internal Assertion assertion;

        public AssertionFacet(Assertion assertion)
        {
            this.assertion = assertion;
        }

        public override string getName()
        {
            return "assertion";
        }

        /*@Nullable*/
        public override string getConstraintName()
        {
            return "cvc-assertions-valid";
        }

        public override UnicodeString getValue()
        {
            // The facet value is the assertion's source text, tidied into a UnicodeString.
            return StringView.tidy(assertion.getConditionText());
        }

        /// <summary>
        /// Assertion facets place no checks on a restriction, so deriving from a type that has one
        /// always passes here.
        /// </summary>
        public override void checkFacetRestriction(UserSimpleType type, SimpleType
         @base, SchemaCompiler compiler)
        {
            // no action
        }

        public override bool testAtomicValue(AtomicValue value)
        {
            // Callers must use the overload that takes ConversionRules; this one always throws.
            throw new UnsupportedOperationException("Validation context required");
        }

        public bool testAtomicValue(AtomicValue value, ConversionRules validationContext)
        {
            // The atomic value is passed as an AtomicSequence, and null rules send testSimple down
            // its static-context path.
            return assertion.testSimple(value, validationContext);
        }

        public override bool testListValue(AtomicSequence value)
        {
            // As with atomic values, list values can only be tested through the overload that
            // takes rules.
            throw new UnsupportedOperationException("Validation context required");
        }

        public bool testListValue(AtomicSequence value,
            ConversionRules rules)
        {
            return assertion.testSimple(value, rules);
        }

        public override void serializeFacet(SchemaModelSerializer serializer)
        {
            serializer.startElement("assert");
            // The fixed attribute is written only when true; a non-fixed facet has no attribute
            // rather than "false".
            if (isFixed()) {
                serializer.emitAttribute("fixed", "true");
            }
            assertion.serialize(serializer);
            serializer.endElement();
        }

        /// <summary>
        /// Get the facet represented as a function item, giving access to its properties.
        /// </summary>
        public override FunctionItem getFacetAsFunctionItem()
        {
            AssertionFacet facet = this;
            // Keys are "class", "implementation" and "value"; "value" returns the assertion's own
            // accessor function, and unknown keys give an empty sequence.
            return SchemaStructure.accessorFunction(arg => {
                string property = arg.head().getStringValue();
                return property switch
                {
                    "class" => new StringValue(getName()),
                    "implementation" => new ObjectValue<AssertionFacet>(facet),
                    "value" => assertion.getComponentAsFunction(),
                    _ => EmptySequence.INSTANCE
                };
            });
        }

    }
}
