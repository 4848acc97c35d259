using Saxon.Hej.trans;
using Saxon.Hej.type;


namespace Saxon.Eej.ee.schema;

/**
 * Length Facet
 */
public class MaxLengthFacet : LengthRangeFacet
{

    /**
     * Get the constraining facet name
     *
     * @return the string Constraining_Facet
     */
    public override string getName()
    {
        return "maxLength";
    }


    /**
     * Check that this facet is a valid restriction of a base facet
     *
     * @param type     the type to which this facet belongs
     * @param base     the base type ("memberType" if restricting a union type)
     * @param compiler the SchemaCompiler used to compile the schema containing this facet restriction
     * @throws SchemaException if this facet is not a valid restriction of the base facet
     */
    public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
    {
        if (@base is UserSimpleType userBase)
        {

            var baseLength = userBase.getFacet(typeof(LengthFacet));
            if (baseLength != null)
            {
                // When the base has a length, maxLength must equal it, and an ancestor must
                // declare that same maxLength without a length facet.
                if (requiredLength != baseLength.toLong())
                {
                    throw new SchemaException("In a type derived by restriction, the maxLength facet conflicts with the length of the base type");
                }
                SchemaType baseType = @base;       // base type is deliberately off to one side of this test
                bool ok = false;
                while (baseType is UserSimpleType)
                {
                    var ancestorMaxLength = ((UserSimpleType)baseType).getFacet(typeof(MaxLengthFacet));
                    if (ancestorMaxLength is not null && ancestorMaxLength.toLong() == requiredLength &&
                        ((UserSimpleType)baseType).getFacet(typeof(LengthFacet)) is null)
                    {
                        ok = true;
                        break;
                    }
                    baseType = baseType.getBaseType();
                }
                if (!ok)
                {
                    throw new SchemaException("A type cannot have both a length and a maxLength facet unless " +
                            "it is derived from a type having the same maxLength and no length facet");
                }
            }

            var baseMinLength = userBase.getFacet(typeof(MinLengthFacet));
            if (baseMinLength!=null && requiredLength < baseMinLength.toLong())
            {
                throw new SchemaException("In a type derived by restriction, the maxLength facet is shorter than the minLength of the base type");
            }

            var baseMaxLength = userBase.getFacet(typeof(MaxLengthFacet));
            if (baseMaxLength!=null && requiredLength > baseMaxLength.toLong())
            {
                throw new SchemaException("In a type derived by restriction, the maxLength facet is longer than the maxLength of the base type");
            }
        }
        else if (@base is BuiltInListType && requiredLength == 0)
        {
            throw new SchemaException("In a type derived by restriction from a built-in list type, the maxLength facet cannot be zero because the base type has minLength=1");
        }
    }

    public override bool testLength(int actualLength)
    {
        return actualLength <= requiredLength;
    }

}
