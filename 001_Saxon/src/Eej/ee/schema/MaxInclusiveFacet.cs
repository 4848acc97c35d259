using Saxon.Hej.expr.sort;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema;

/**
 * Maximum inclusive Facet
 */
public class MaxInclusiveFacet : ValueRangeFacet
{

    /**
     * Get the constraining facet name
     *
     * @return the string Constraining_Facet
     */
    public override string getName()
    {
        return "maxInclusive";
    }

    protected internal override bool testComparisonOK(int comparisonResult)
    {
        // A value passes when it compares at or below the facet value.
        return comparisonResult <= 0;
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

        ValueRangeFacet minExcl = (ValueRangeFacet)type.getFacet(typeof(MinExclusiveFacet));
        if (minExcl != null)
        {
            minExcl.convertToTargetType(@base, type.getConfiguration());
            if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minExcl.requiredValue) <= 0)
            {
                throw new SchemaException("maxInclusive facet is less than or equal to minExclusive");
            }
        }

        ValueRangeFacet minIncl = (ValueRangeFacet)type.getFacet(typeof(MinInclusiveFacet));
        if (minIncl != null)
        {
            minIncl.convertToTargetType(@base, type.getConfiguration());
            // maxInclusive may equal minInclusive, which allows a single value. It may not equal
            // minExclusive.
            if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minIncl.requiredValue) < 0)
            {
                throw new SchemaException("maxInclusive facet is less than or equal to minInclusive");
            }
        }

        // difficult to see how the value range rules are broken if we just
        // change the value of maxInclusive
    }
}
