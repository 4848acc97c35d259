using Saxon.Hej.expr.parser;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema;

/**
 * A field in an identity constraint. This class implements the {@code <field>} element in
 * the schema.
 * <p/>
 * We do not (at present) provide any API for querying the properties of the XPath expression
 * itself from outside the Saxon engine.
 */
public class IdentityField : FieldOrSelector
{
    private BuiltInAtomicType builtInBaseType;
    private bool listValued;
    private bool ascending = false;

    /**
     * Construct a field, and parse the XPath expression appearing in
     * its {@code xpath} attribute
     */
    public IdentityField(string xpath)
    {
        setXPath(xpath);
    }

    /**
     * Get the built-in (non-list) type of the attribute or element selected by this
     * field. This will return null in the case of a list-valued field.
     * @return the built-in type of the field if known
     */
    public BuiltInAtomicType getBuiltInBaseType()
    {
        return builtInBaseType;
    }

    /**
     * Ask whether the value of this field is list-valued, meaning that it selects
     * an element with built-in simple content that is a list type
     * @return true if the field is list valued, false if not
     */
    public bool isListValued()
    {
        return listValued;
    }

    /**
     * Set information about the built-in content type of the field (attribute or element)
     * selected by this field, and whether the value of this field is list-valued
     * @param builtInBaseType the built-in atomic type of the field element or attribute
     * @param listValued true if the field is list-valued
     */
    public void setBuiltInBaseType(BuiltInAtomicType builtInBaseType, bool listValued)
    {
        this.builtInBaseType = builtInBaseType;
        this.listValued = listValued;
    }

    /**
     * Set whether the key is ascending
     * @param upwards true if the key is ascending
     */
    public void setAscending(bool upwards)
    {
        ascending = upwards;
    }

    /**
     * Ask whether the key is ascending
     * @return true if the key is ascending
     */
    public bool isAscending()
    {
        return ascending;
    }

    /**
     * Ask what the expression will return when applied to a context item of known
     * type
     *
     * @param visitor Provides type checking and visiting information in the context of processing a particular
     *                expression.
     * @param contextItemType the type of the context item by which the expression will be evaluated
     * @return the maximum number of items that the expression can return to the target of the node, for example
     * {@link Cardinality#EXACTLY_ONE}, {@link Cardinality#ZERO_OR_MORE}
     */
    public int getCardinality(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
    {
        // The compiled expression is replaced in place, so later evaluation uses the optimized
        // form.
        selectExpression = selectExpression.simplify().typeCheck(visitor, contextItemType).optimize(visitor, contextItemType);
        return selectExpression.getCardinality();
    }
}
