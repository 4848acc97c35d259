using Saxon.Hej.expr.sort;

namespace Saxon.Eej.ee.schema;

/**
 * Minimum inclusive Facet
 */
public class MinInclusiveFacet : ValueRangeFacet {

	/**
	 * Get the constraining facet name
	 *
	 * @return the string Constraining_Facet
	 */
	public override string getName()
    {
        return "minInclusive";
    }

    protected internal override bool testComparisonOK(int comparisonResult)
    {
        // A value passes when it compares at or above the facet value.
        return comparisonResult >= 0;
    }
}
