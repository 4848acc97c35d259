using System.Linq;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class implements the schema-defined totalDigits facet
    /// </summary>

    public class TotalDigitsFacet : DigitsFacet
    {

        public override string getName()
        {
            return "totalDigits";
        }

        public override void setValue(string value)
        {
            int num;
            try
            {
                // A value that cannot be parsed as an integer is reported as a schema error, not
                // as a number-format error.
                num = Utils.ParseInt(value);
            }
            catch (NumberFormatException)
            {
                throw new SchemaException("Value of " + getName() + " facet must be an integer");
            }
            // Zero and negative values are rejected, so the smallest legal value is 1.
            if (num <= 0)
            {
                throw new SchemaException("Value of totalDigits must be greater than zero");
            }
            setNumericValue(num);
        }


        /**
         * Check that a facet is consistent with the base type, and throw an exception if not
         *
         * @param type The type from which the new type is to be derived (the base type)
         * @param base The base type of that type
         * @param compiler the schema compiler
         */

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            base.checkFacetRestriction(type, @base, compiler);

            // Only user-defined base types are compared here. For a built-in base, just the
            // inherited check applies.
            if (@base is UserSimpleType)
            {
                DigitsFacet baseDigits = (DigitsFacet)((UserSimpleType)@base).getFacet(typeof(TotalDigitsFacet));
                if (baseDigits != null)
                {
                    // The value may narrow the base's setting but never widen it. Example: with a
                    // base of 5, a value of 3 passes and 7 fails.
                    if (getNumericValue() > baseDigits.getNumericValue())
                    {
                        throw new SchemaException(
                                "The totalDigits facet must not exceed the value on the base type");
                    }
                    // A fixed base value must be repeated exactly. With a fixed base of 5, a value
                    // of 3 fails as well.
                    if (baseDigits.isFixed() && getNumericValue() != baseDigits.getNumericValue())
                    {
                        throw new SchemaException(
                                "The totalDigits facet is fixed in the base type and cannot be varied");
                    }
                }
            }
        }
    }
}
