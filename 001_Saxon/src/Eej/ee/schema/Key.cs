namespace Saxon.Eej.ee.schema;

/**
 * A key or unique constraint in a schema definition.
 * <p/>
 * The identity constraint consists of a name and two XPath expressions. The selector is an
 * XPath expression which indicates the nodes to be included in the scope of the identity constraint.
 * The field (of which there may be more than one) is an XPath expression which indicates the
 * value to be used as a key.
 */
public class Key : IdentityConstraint
{
    /// <summary>
    /// The constraint is a key because of its class, and typeCheck only warns about fields that may
    /// be empty for Key instances.
    /// </summary>
    public override string getConstraintCategory()
    {
        return "key";
    }
}
