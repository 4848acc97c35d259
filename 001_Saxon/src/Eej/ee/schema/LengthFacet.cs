/*
 * Implements the XSD length facet. testLength accepts a value only when its length equals
 * requiredLength, which is inherited from LengthRangeFacet. checkFacetRestriction throws
 * SchemaException when the length is not a legal restriction. The checks run in order: first
 * against the length, minLength and maxLength of a user-defined base type, then against the
 * minLength and then the maxLength declared on the restricting type. The last two checks walk up
 * the base-type chain for an ancestor that declared the same bound without a length facet.
 */
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema;

/**
 * Length Facet
 */
public class LengthFacet : LengthRangeFacet
{

    /**
     * Get the constraining facet name
     *
     * @return the string Constraining_Facet
     */
    public override string getName()
    {
        return "length";
    }

    /// <summary>
    /// Check that this facet is a valid restriction of a base facet
    /// </summary>
    /// <param name="type">the type to which this facet belongs</param>
    /// <param name="base">the base type ("memberType" if restricting a union type)</param>
    /// <param name="compiler">the SchemaCompiler used to compile the schema containing this facet restriction</param>
    /// <exception cref="SchemaException">if this facet is not a valid restriction of the base facet</exception>
    public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
    {
        // The base-facet comparisons run only when the base is a UserSimpleType. Otherwise control
        // goes straight to the checks on the type's own facets.
        if (@base is UserSimpleType userBase)
        {
            var baseLength = userBase.getFacet(typeof(LengthFacet));
            // A base length may be repeated but not altered. For example, a base length of 4 with
            // requiredLength 5 throws.
            if (baseLength != null && requiredLength != ((LengthFacet)baseLength).requiredLength)
            {
                throw new SchemaException("In a type derived by restriction, the length facet must not be changed");
            }

            var baseMinLength = userBase.getFacet(typeof(MinLengthFacet));
            if (baseMinLength != null)
            {
                // With a base minLength of 3, a length of 2 throws. A length of 3 or more passes,
                // unless that minLength is fixed, in which case only exactly 3 passes.
                if (requiredLength < baseMinLength.toLong())
                {
                    throw new SchemaException("In a type derived by restriction, the length facet is shorter than the minLength of the base type");
                }
                if (baseMinLength.isFixed() && requiredLength != baseMinLength.toLong())
                {
                    throw new SchemaException("The minLength facet is fixed in the base type and cannot be varied");
                }
            }
            var baseMaxLength = userBase.getFacet(typeof(MaxLengthFacet));
            if (baseMaxLength != null)
            {
                if (requiredLength > baseMaxLength.toLong())
                {
                    throw new SchemaException("In a type derived by restriction, the length facet is longer than the maxLength of the base type");
                }
                if (baseMaxLength.isFixed() && requiredLength != baseMaxLength.toLong())
                {
                    throw new SchemaException("The maxLength facet is fixed in the base type and cannot be varied");
                }
            }

        }

        // One type may have both minLength and length only if some ancestor declares that same
        // minLength and no length facet. The loop walks up base types until it reaches one that is
        // not a UserSimpleType.
        var minLength = type.getFacet(typeof(MinLengthFacet));
        if (minLength != null)
        {
            if (minLength.toLong() > requiredLength)
            {
                throw new SchemaException("The minLength facet is longer than the length facet");
            }
            long minLength2 = minLength.toLong();
            SchemaType baseType = @base;       // base type is deliberately off to one side of this test
            bool ok = false;
            while (baseType is UserSimpleType baseType1)
            {
                var baseMinLength = baseType1.getFacet(typeof(MinLengthFacet));
                if (baseMinLength is not null && baseMinLength.toLong() == minLength2 &&
                        baseType1.getFacet(typeof(LengthFacet)) is null)
                {
                    ok = true;
                    break;
                }
                baseType = baseType.getBaseType();
            }
            // If the walk ended at a built-in list type, a minLength of 1 is accepted, matching
            // the minimum of one item such list types impose.
            if (minLength2 == 1 && baseType is BuiltInListType)
            {
                ok = true;
            }
            if (!ok)
            {
                throw new SchemaException("A type cannot have both a length and a minLength facet unless " +
                        "it is derived from a type having the same minLength and no length facet");
            }
        }

        // Same rule as for minLength, but with no list-type exception. For example, length 5 with
        // maxLength 5 fails unless an ancestor declares maxLength 5 and no length facet.
        var maxLength = type.getFacet(typeof(MaxLengthFacet));
        if (maxLength != null)
        {
            if (maxLength.toLong() < requiredLength)
            {
                throw new SchemaException("The maxLength facet is shorter than the length facet");
            }
            long maxLength2 = maxLength.toLong();
            SchemaType baseType = @base;       // base type is deliberately off to one side of this test
            bool ok = false;
            while (baseType is UserSimpleType baseType1)
            {
                var baseMaxLength = baseType1.getFacet(typeof(MaxLengthFacet));
                if (baseMaxLength is not null && baseMaxLength.toLong() == maxLength2 &&
                    baseType1.getFacet(typeof(LengthFacet)) is null)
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
    }

    public override bool testLength(int actualLength)
    {
        // Exact equality, not a bound: with requiredLength 3, lengths 2 and 4 both fail.
        return actualLength == requiredLength;
    }

}
