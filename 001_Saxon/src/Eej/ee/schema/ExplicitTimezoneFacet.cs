/*
 * Implements the explicitTimezone facet of a simple type, which holds one of three settings:
 * required, optional or prohibited. setValue parses the schema string into that setting and
 * getValue maps it back to a shared Latin1 string. During schema compilation checkFacetRestriction
 * compares the setting with the base type, and during validation testAtomicValue applies it to
 * each value. getFacetAsFunctionItem exposes the same properties through an accessor function.
 */
using System;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava;

namespace Saxon.Eej.ee.schema
{
    public class ExplicitTimezoneFacet : Facet
    {
        private static readonly Latin1 U_REQUIRED = Latin1.of("required");
        private static readonly Latin1 U_OPTIONAL = Latin1.of("optional");
        private static readonly Latin1 U_PROHIBITED = Latin1.of("prohibited");
        
        /// <summary>
        /// Stays at the enum's default until setValue succeeds.
        /// </summary>
        private Optionality facetValue;

        public ExplicitTimezoneFacet()
        {
        }

        public override string getName()
        {
            return "explicitTimezone";
        }

        public override UnicodeString getValue()
        {
            UnicodeString val;
            // Each setting maps to one of the three static strings, so repeated calls return the
            // same instances.
            switch (facetValue)
            {
                case Optionality.REQUIRED:
                    val = U_REQUIRED;
                    break;
                case Optionality.OPTIONAL:
                    val = U_OPTIONAL;
                    break;
                case Optionality.PROHIBITED:
                    val = U_PROHIBITED;
                    break;
                default:
                    throw new Exception();
            }

            return val;
        }

        public void setValue(string value)
        {
            Optionality val;
            // The match is exact and case-sensitive, so "Required" is rejected. When the value is
            // rejected, facetValue keeps its previous setting.
            switch (value) {
                case "required":
                    val = Optionality.REQUIRED;
                    break;
                case "optional":
                    val = Optionality.OPTIONAL;
                    break;
                case "prohibited":
                    val = Optionality.PROHIBITED;
                    break;
                default:
                    throw new SchemaException("Value of explicitTimezone facet must be required, optional, or prohibited");
            }

            this.facetValue = val;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            // For a user-defined atomic base the rules compare against the base's own
            // explicitTimezone facet, if it has one. An optional base lets the derived type choose
            // any setting. Required and prohibited must stay as they are. For example, a required
            // base with an optional derivation fails at the third check.
            if (@base is UserAtomicType)
            {
                var baseFacet = (ExplicitTimezoneFacet)((UserAtomicType)@base).getFacet(typeof(ExplicitTimezoneFacet));
                if (baseFacet != null)
                {
                    // The fixed check runs first, so a fixed optional base rejects any change even
                    // though optional would otherwise allow one.
                    if (baseFacet.isFixed() && facetValue != baseFacet.facetValue)
                    {
                        throw new SchemaException("The explicitTimezone facet is fixed in the base type and cannot be varied");
                    }
                    if (baseFacet.facetValue == Optionality.PROHIBITED &&
                        facetValue != Optionality.PROHIBITED) {
                        throw new SchemaException("The explicitTimezone is prohibited in the base type so it must be prohibited in the derived type");
                    }
                    if (baseFacet.facetValue == Optionality.REQUIRED &&
                        facetValue != Optionality.REQUIRED) {
                        throw new SchemaException("The explicitTimezone is required in the base type so it must be required in the derived type");
                    }
                }
            } else if (@base.getFingerprint() == 565) {
                // Facet cannot be used to prohibit timezone on xs:dateTimeStamp
                if (facetValue != Optionality.REQUIRED) {
                    throw new SchemaException("The explicitTimezone is required in the base type so it must be required in the derived type");
                }
            }
        }

        public override bool testAtomicValue(AtomicValue value)
        {
            // An optional setting accepts every value, including values that are not
            // CalendarValues. Otherwise the value must be a CalendarValue, and having a timezone
            // must match required. For example, a required setting with a date that has no
            // timezone gives false == true, which fails. A prohibited setting with a timezone
            // gives true == false, which also fails.
            return facetValue == Optionality.OPTIONAL || (value is CalendarValue &&
                    ((facetValue == Optionality.REQUIRED) == ((CalendarValue)value).hasTimezone()));
        }

        public override FunctionItem getFacetAsFunctionItem()
        {
            ExplicitTimezoneFacet facet = this;
            return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda(arg =>
            {
                string fname = arg.head().getStringValue();
                // Properties are looked up by name. Names that are not recognised return an empty
                // sequence.
                switch (fname)
                {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<ExplicitTimezoneFacet>(facet);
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
