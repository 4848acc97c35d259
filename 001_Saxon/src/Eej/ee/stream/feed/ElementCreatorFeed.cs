using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// Feed corresponding to an ElementCreator expression, in streamed execution mode. An ElementCreator creates a new
/// element node, and this is invoked in response to execution of an xsl:element instruction or
/// similar (provided streamability conditions are satisfied).
/// </summary>
/// <remarks>
/// The feed for a new elememt works as follows.
/// <list type="bullet">
/// <item><description>
/// On open, an element node is emitted (or several, in the case of bequeathed namespaces)
/// </description></item>
/// <item><description>
/// In response to subsequent events that create child nodes, child nodes are created and emitted.
/// This is done by virtue of the fact that the nextOutputter of this ElementCreatorFeed is in fact
/// a feed corresponding to a child instruction, for example an xsl:copy-of or an xsl:text. (This
/// arrangement is quite subtle, but crucial as the streamability analysis depends on it).
/// </description></item>
/// <item><description>
/// On close, the element node is closed
/// </description></item>
/// </list>
/// </remarks>
public class ElementCreatorFeed : ComplexNodeEventFeed
{
    /// <summary>
    /// Construct an ElementCreatorFeed
    /// </summary>
    /// <param name="exp">Saxon internal representation of the construct expression (xsl:element, xsl:(per-)document, e.g)</param>
    /// <param name="parentExpressionFeed">the feed to which the element nodes are to be appended</param>
    /// <param name="context">Saxon dynamic evaluation context</param>
    public ElementCreatorFeed(Expression exp, ItemFeed parentExpressionFeed, XPathContext context)
        : base(exp, parentExpressionFeed, context)
    {
    }

    /// <summary>
    /// Implement logic to be carried out on startElement.
    /// </summary>
    protected internal override void processLeft(XPathContext context)
    {
        ElementCreator ei = (ElementCreator)getExpression();
        ElementCreator.ElementCreationDetails details = ei.makeElementCreationDetails();
        try
        {
            Schema schema = ei.getRetainedStaticContext().getImportedSchema();
            NodeName nameCode = details.getNodeName(context);
            // The annotation given here is only provisional: untyped when validation is requested,
            // and anyType otherwise. Any validator added below produces the actual types.
            SchemaType type = ei.getValidationAction() != Validation.PRESERVE
                ? Untyped.INSTANCE
                : AnyType.INSTANCE;

            // When types are not preserved, next is replaced by a validator chain before the
            // element starts, so every event after this goes through validation.
            if (!ei.isPreservingTypes())
            {

                ParseOptions options = ei.getValidationOptions()
                    .withTopLevelElement(nameCode.getStructuredQName());
                Receiver validator = schema.getElementValidator(next, options, ei.getLocation());
                next = new ComplexContentOutputter(validator);
            }

            // A system ID that is already set is kept; the element's own system ID is used only
            // when none is set.
            if (next.getSystemId() == null)
            {
                next.setSystemId(details.getSystemId(context));
            }

            // DISINHERIT_NAMESPACES stops the children from inheriting in-scope namespaces unless
            // inheritance was asked for.
            int elementProperties = ei.isBequeathNamespacesToChildren() ? 0 : ReceiverOption.DISINHERIT_NAMESPACES;

            next.startElement(nameCode, type, ei.getLocation(), elementProperties);
            ei.outputNamespaceNodes(next, nameCode, null);
        }
        catch (XPathException e)
        {
            throw e.maybeWithLocation(ei.getLocation()).maybeWithContext(context);
        }

    }

    /// <summary>
    /// Implement logic to be carried out on endElement.
    /// </summary>
    protected internal override void processRight(XPathContext context)
    {
        try
        {
            endElement();
        }
        catch (XPathException e)
        {
            // Errors at end tag are reported as dynamic errors rather than thrown, so the stream
            // can go on.
            dynamicError(e);
        }
    }

    public override string ToString()
    {
        return getExpression().toShortString();
    }
}
