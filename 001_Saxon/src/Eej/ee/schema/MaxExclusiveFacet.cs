using Saxon.Hej.expr.sort;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema;

/**
 * Maximum exclusive Facet
 */
public class MaxExclusiveFacet : ValueRangeFacet {

	/**
	 * Get the constraining facet name
	 *
	 * @return the string Constraining_Facet
	 */

	public override string getName()
    {
        return "maxExclusive";
    }

    /// <summary>
    /// A value passes when it compares below the facet value.
    /// </summary>
    protected internal override bool testComparisonOK(int comparisonResult)
    {
        return comparisonResult < 0;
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

        // The rule against having both maxExclusive and maxInclusive applies only when both are
        // introduced at this level of derivation. Inherited facets do not conflict.
        if (isNewlyIntroduced(@base))
        {
            Facet maxInclusive = type.getFacet(typeof(MaxInclusiveFacet));
            if (maxInclusive != null && maxInclusive.isNewlyIntroduced(@base))
            {
                throw new SchemaException("Cannot specify both maxExclusive and maxInclusive facets on the same type");
            }
        }

        ValueRangeFacet minExcl = (ValueRangeFacet)type.getFacet(typeof(MinExclusiveFacet));
        if (minExcl != null)
        {
            // The min facet is converted to the base type before comparing, so both values belong
            // to one value space.
            minExcl.convertToTargetType(@base, type.getConfiguration());
            if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minExcl.requiredValue) <= 0)
            {
                throw new SchemaException("maxExclusive facet is less than or equal to minExclusive");
            }
        }

        ValueRangeFacet minIncl = (ValueRangeFacet)type.getFacet(typeof(MinInclusiveFacet));
        if (minIncl != null)
        {
            minIncl.convertToTargetType(@base, type.getConfiguration());
            if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minIncl.requiredValue) <= 0)
            {
                throw new SchemaException("maxExclusive facet is less than or equal to minInclusive");
            }
        }

        if (@base is UserSimpleType baseUserType)
        {
            ValueRangeFacet max = (ValueRangeFacet)baseUserType.getFacet(typeof(MinInclusiveFacet));
            if (max != null && SimpleTypeComparison.getInstance().compareItems(requiredValue, max.requiredValue) <= 0)
            {
                throw new SchemaException("The value of the maxExclusive facet is less than or equal to the minInclusive facet " +
                        "of the base type");
            }
        }
        else
        {
            // check the min/maxExclusive value against the value space of the built-in type minInclusive. There's no need
            // to check it against any minExclusive/minInclusive, since we've already done that
            BuiltInAtomicType builtIn = (BuiltInAtomicType)@base;
            bool ok = true;
            if (requiredValue is Int64Value int64Value1)
            {
                // The value just below maxExclusive must still fit the built-in type. For example,
                // maxExclusive 0 on xs:nonNegativeInteger leaves -1, which is out of range, so
                // nothing valid remains.
                ok = IntegerValue.checkRange(int64Value1.longValue() - 1, builtIn);
            }
            else if (requiredValue is BigIntegerValue int64Value)
            {
                ok = IntegerValue.checkBigRange(int64Value.asBigInteger() - System.Numerics.BigInteger.One, builtIn);
            }
            if (!ok)
            {
                throw new SchemaException("The value of the maxExclusive facet is less than or equal to the minInclusive " +
                        "of the built-in base type");
            }
        }
    }
}
