using System;
using System.Linq;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /**
     * Class to model the whitespace facet
     */
    public class WhitespaceFacet : Facet
    {

        /// <summary>
        /// Cached string forms of the three actions, returned by getValue.
        /// </summary>
        private static readonly UnicodeString U_PRESERVE = Latin1.of("preserve");
        private static readonly UnicodeString U_COLLAPSE = Latin1.of("collapse");
        private static readonly UnicodeString U_REPLACE = Latin1.of("replace");

        /// <summary>
        /// Holds a Whitespace action constant; it stays at its default until setValue is called,
        /// and getValue then returns null.
        /// </summary>
        private int action;

        public WhitespaceFacet() { }

        /**
         * Allow the whiteSpace facet to be set in an extended SimpleType even if the
         * simpleContentExtensionsAllowed configuration option is not set
         *
         * @return false
         */
        public override bool isConstraining()
        {
            // Returning false lets the facet appear on extended simple types without that option
            // being enabled.
            return false;
        }

        /**
         * Get the name of the facet as a string
         */

        public override String getName()
        {
            return "whiteSpace";
        }

        /**
         * Set the required value of the whitespace facet
         *
         * @param value the required whitespace facet value as a string
         */

        public void setValue(String value)
        {
            switch (value)
            {
                case "preserve":
                    action = Whitespace.PRESERVE;
                    break;
                case "replace":
                    action = Whitespace.REPLACE;
                    break;
                case "collapse":
                    action = Whitespace.COLLAPSE;
                    break;
                default:
                    // Matching is exact and case-sensitive; "Collapse" or a padded value is
                    // rejected.
                    throw new SchemaException("Invalid whiteSpace facet value: " + value);
            }
        }

        /**
         * Get the required value of the whitespace facet
         *
         * @return the required value, as a string
         */
        public override UnicodeString getValue()
        {
            UnicodeString val;
            switch (action)
            {
                case Whitespace.PRESERVE:
                    val = U_PRESERVE;
                    break;
                case Whitespace.REPLACE:
                    val = U_REPLACE;
                    break;
                case Whitespace.COLLAPSE:
                    val = U_COLLAPSE;
                    break;
                default:
                    // Reached only when setValue was never called.
                    val = null;
                    break;
            }
            return val;
        }

        /**
         * Ask whether the facet specifies a whitespace handling action
         *
         * @return Whitespace.PRESERVE, Whitespace.REPLACE, or Whitespace.COLLAPSE according to the value of
         * the facet
         */

        public override int getWhitespaceAction()
        {
            return action;
        }

        /**
         * Determine whether the facet is consistent with a given base type. In Saxon, unlike XSD 1.0, changing or
         * weakening the whitespace normalization action is permitted.
         *
         * @param type the type in which this facet is defined
         * @param base the base type within which this type is defined
         * @throws net.sf.saxon.type.SchemaException if the restriction is invalid
         */

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            if (@base.isListType())
            {
                if (action != Whitespace.COLLAPSE)
                {
                    throw new SchemaException("The whiteSpace facet on a list type must be {collapse}");
                }
            }
            else if (@base.isUnionType())
            {
                throw new SchemaException("The whiteSpace facet is not applicable to a union type");
            }
            else
            {
                // The facet on xs:anySimpleType was validated elsewhere, so it is skipped here.
                if (!(@base is AnySimpleType))
                { // already validated in the case of xs:anySimpleType
                    int primitive = ((AtomicType)@base).getPrimitiveType();
                    // Types other than xs:string itself are checked; xs:string may declare any
                    // action.
                    if (type.getFingerprint() != StandardNames.XS_STRING)
                    {
                        if (primitive == StandardNames.XS_STRING)
                        {
                            // This relies on the Whitespace constants ordering from weakest to
                            // strongest, so a numerically lower action means weaker normalization
                            // than the base.
                            if (action < @base.getWhitespaceAction())
                            {
                                throw new SchemaException("The whiteSpace normalization must not be weaker than that of the base type");
                            }
                        }
                        else
                        {
                            // Non-string primitives always collapse whitespace, so no other value
                            // is permitted.
                            if (action != Whitespace.COLLAPSE)
                            {
                                throw new SchemaException("The whiteSpace facet must be {collapse} unless the type is derived from string");
                            }
                        }
                    }
                }
            }
        }

        /**
         * Test whether a given atomic value is approved.
         *
         * @param value an atomic value
         * @return always true: this facet imposes no constraint on the value
         */

        public override bool testAtomicValue(AtomicValue value)
        {
            // Whitespace is applied to the lexical form before validation, so the typed value has
            // nothing left to check.
            return true;
        }

        public override FunctionItem getFacetAsFunctionItem()
        {
            WhitespaceFacet facet = this;
            return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => {
                string s = arg.head().getStringValue();
                switch (s)
                {
                    case "class":
                        // Unlike the range facet's accessor, this one builds new StringValue
                        // objects on every call.
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<WhitespaceFacet>(facet);
                    case "value":
                        return new StringValue(getValue());
                    case "fixed":
                        return BooleanValue.get(isFixed());
                    default:
                        return EmptySequence.INSTANCE;
                }
            }));
        }


    }

}
