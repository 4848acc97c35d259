/*
 * Implements the fractionDigits facet, an upper bound on the number of digits after the decimal
 * point. The bound is kept as a non-negative integer through DigitsFacet's numeric value. setValue
 * parses and checks the schema string. checkFacetRestriction, which runs during schema
 * compilation, checks the bound against the primitive type, the totalDigits facet of the same type
 * and the fractionDigits facet of the base type.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.str;
using Saxon.Hej;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A facet that imposes an upper bound on the number of digits after the decimal point.
    /// </summary>
    public class FractionDigitsFacet : DigitsFacet
    {
        public override string getName()
        {
            return "fractionDigits";
        }

        /// <summary>
        /// Supply the value of the facet as a string
        /// </summary>
        /// <param name="value">the value of the facet</param>
        public override void setValue(string value)
        {
            int digits;
            // Any string that the integer parse rejects becomes a SchemaException. Zero is
            // accepted, but a negative value such as -1 is rejected below.
            try
            {
                digits = Utils.ParseInt(value);
            }
            catch (NumberFormatException)
            {
                throw new SchemaException("Value of fractionDigits must be an integer");
            }
            if (digits < 0)
            {
                throw new SchemaException("Value of fractionDigits must not be negative");
            }
            setNumericValue(digits);
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            // The inherited DigitsFacet checks run before the fractionDigits rules.
            base.checkFacetRestriction(type, @base, compiler);
            if (((AtomicType)@base).getPrimitiveType() == StandardNames.XS_INTEGER && getNumericValue() != 0) {
                throw new SchemaException("The fractionDigits facet on an integer type must be zero");
            }
            var totalDigitsFacet = (TotalDigitsFacet)type.getFacet(typeof(TotalDigitsFacet));
            // For example, totalDigits 5 with fractionDigits 6 fails, while 5 with 5 passes.
            if (totalDigitsFacet != null && totalDigitsFacet.getNumericValue() < getNumericValue()) {
                throw new SchemaException("The fractionDigits facet exceeds the totalDigits");
            }

            // Built-in bases skip this comparison. With a base value of 3, a derived value of 4
            // fails. A derived value of 2 passes unless the base facet is fixed, in which case
            // only 3 is allowed.
            if (@base is UserSimpleType) {
                var baseFacet = (DigitsFacet)((UserSimpleType)@base).getFacet(typeof(FractionDigitsFacet));
                if (baseFacet != null) {
                    if (getNumericValue() > baseFacet.getNumericValue()) {
                        throw new SchemaException("The fractionDigits facet must not exceed the value on the base type");
                    }
                    if (baseFacet.isFixed() && getNumericValue() != baseFacet.getNumericValue()) {
                        throw new SchemaException("The fractionDigits facet is fixed in the base type and cannot be varied");
                    }
                }
            }
        }
    }

}
