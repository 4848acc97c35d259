using Saxon.Hej.functions;
using Saxon.Hej.type;
using Saxon.Hej.value;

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
    }

    public override bool testLength(int actualLength)
    {
        return actualLength >= requiredLength;
    }

}
