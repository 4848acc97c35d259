namespace Saxon.Eej.ee.schema;

/**
 * The selector indicates the nodes to be included in the scope of the identity constraint. XPath
 * is used to provide the value; the expression, however, is limited to a chain of child::, descendant::
 * and self:: steps (not necessarily consecutive), with extension attributes allowed.
 */

public class IdentitySelector : FieldOrSelector
{
    /// <summary>
    /// Create a selector, supplying an XPath expression
    /// </summary>
    public IdentitySelector(string xpath)
    {
        setXPath(xpath);
    }
}
