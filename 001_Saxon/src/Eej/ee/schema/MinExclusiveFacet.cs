using Saxon.Hej.expr.sort;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.schema;

/**
 * Minimum exclusive Facet
 */
public class MinExclusiveFacet : ValueRangeFacet
{

    /**
     * Get the constraining facet name
     *
     * @return the string Constraining_Facet
     */
    public override string getName()
    {
        return "minExclusive";
    }

    protected internal override bool testComparisonOK(int comparisonResult)
    {
        // A value passes when it compares above the facet value.
        return comparisonResult > 0;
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
        base.checkFacetRestriction(type, @base, compiler);

        if (isNewlyIntroduced(@base))
        {
            Facet minInclusive = type.getFacet(typeof(MinInclusiveFacet));
            if (minInclusive != null && minInclusive.isNewlyIntroduced(@base))
            {
                throw new SchemaException("Cannot specify both minExclusive and minInclusive facets on the same type");
            }
        }

        if (@base is UserSimpleType userType)
        {
            ValueRangeFacet maxInclusive = (ValueRangeFacet)userType.getFacet(typeof(MaxInclusiveFacet));
            if (maxInclusive != null &&
                    SimpleTypeComparison.getInstance().compareItems(requiredValue, maxInclusive.requiredValue) >= 0)
            {
                throw new SchemaException("The value of the minExclusive facet is greater than or equal to the maxInclusive " +
                        "facet of the base type");
            }
        }
        else
        {
            // check the min/maxExclusive value against the value space of the built-in type maxInclusive. There's no need
            // to check it against any minExclusive/minInclusive, since we've already done that
            BuiltInAtomicType? builtIn = (BuiltInAtomicType)@base;
            if (builtIn.getBasicAlphaCode().StartsWith("ADI"))
            {
                bool ok = true;
                if (requiredValue is Int64Value int64Value1)
                {
                    // The value just above minExclusive must still fit the built-in type. This
                    // check runs only for types whose alpha code starts with "ADI". For example,
                    // minExclusive 255 on xs:unsignedByte leaves 256, which fails.
                    ok = IntegerValue.checkRange(int64Value1.longValue() + 1, builtIn);
                }
                else if (requiredValue is BigIntegerValue int64Value)
                {
                    ok = IntegerValue.checkBigRange(int64Value.asBigInteger() + System.Numerics.BigInteger.One, builtIn);
                }

                if (!ok)
                {
                    throw new SchemaException("The value of the minExclusive facet is greater than or equal to the maxInclusive " +
                        "of the built-in base type");
                }
            }
        }

    }
}
