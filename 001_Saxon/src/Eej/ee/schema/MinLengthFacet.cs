using System;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema;

/// <summary>
/// Minimum length facet. A value passes when its length is at least the required length.
/// </summary>
public class MinLengthFacet : LengthRangeFacet
{

    /**
     * Get the constraining facet name
     *
     * @return the string Constraining_Facet
     */
    public override string getName()
    {
        return "minLength";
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
        // The usual check for a lower facet being tightened doesn't work because a value of zero for minLength
        // (which is the default) isn't the same as no minLength

        Facet facet = type.getFacet(typeof(MaxLengthFacet));
        if (facet != null)
        {
            // Equal values are allowed: minLength 5 with maxLength 5 passes, minLength 6 with
            // maxLength 5 fails.
            if (facet.toLong() < requiredLength)
            {
                throw new SchemaException("The minLength facet exceeds the maxLength");
            }
        }

        if (@base is UserSimpleType)
        {
            UserSimpleType baseType = (UserSimpleType)@base;
            var lengthFacet = baseType.getFacet(typeof(LengthFacet));
            if (lengthFacet != null)
            {
                // When the base has a length facet, minLength must equal it exactly, and even then
                // an ancestor must justify it.
                if (requiredLength != lengthFacet.toLong())
                {
                    throw new SchemaException(
                        "In a type derived by restriction, the minLength facet conflicts with the length of the base type");
                }

                SchemaType ancestor = @base;
                bool derivedFromMinLength = false;
                // Walks up through user-defined ancestors and stops at the first built-in type;
                // the search succeeds only at an ancestor with this same minLength and no length
                // facet.
                while (ancestor is UserSimpleType)
                {
                    Facet ancestorMinLength = ((UserSimpleType)ancestor).getFacet(typeof(MinLengthFacet));
                    if (ancestorMinLength != null && ancestorMinLength.toLong() == requiredLength &&
                        ((UserSimpleType)ancestor).getFacet(typeof(LengthFacet)) == null)
                    {
                        derivedFromMinLength = true;
                        break;
                    }

                    ancestor = ancestor.getBaseType();
                }

                if (!derivedFromMinLength)
                {
                    throw new SchemaException(
                        "A type cannot have both a length and a minLength facet unless it is derived from a type having the same minLength and no length facet");
                }
            }

            lengthFacet = baseType.getFacet(typeof(MinLengthFacet));
            if (lengthFacet != null)
            {
                // A restriction may only raise the minimum: base minLength 3 allows 3 or more
                // here, but 2 throws.
                if (requiredLength < lengthFacet.toLong())
                {
                    throw new SchemaException(
                        "In a type derived by restriction, the minLength facet is shorter than the minLength of the base type");
                }
            }

            lengthFacet = baseType.getFacet(typeof(MaxLengthFacet));
            if (lengthFacet != null)
            {
                if (requiredLength > lengthFacet.toLong())
                {
                    throw new SchemaException(
                        "In a type derived by restriction, the minLength facet is longer than the maxLength of the base type");
                }
            }
        }
        else if (@base is BuiltInListType && requiredLength == 0)
        {
            throw new SchemaException(
                "In a type derived by restriction from a built-in list type, the minLength facet cannot be zero because the base type has minLength=1");
        }
    }

    /// <summary>
    /// The bound is inclusive: with requiredLength 2, a length of 2 passes and 1 fails.
    /// </summary>
    public override bool testLength(int actualLength)
    {
        return actualLength >= requiredLength;
    }

}
