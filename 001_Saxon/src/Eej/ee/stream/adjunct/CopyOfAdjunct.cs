/*
 * Adjunct for copy-of that builds a CopyOfFeed configured from the CopyOf instruction. The same
 * feed serves as the composing action for trigger-driven streaming and as the plain item feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct;

/// <summary>
/// Adjunct for a copy-of expression construct: xsl:copy-of instruction, or the copy-of()
/// function.
/// </summary>
///
public class CopyOfAdjunct : ComposingAdjunct, FeedMaker
{
    public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed Out, XPathContext context)  {
        var sf = new CopyOfFeed(watchManager, Out, context);
        CopyOf instruction = (CopyOf)getExpression();
        // The namespace, accumulator and validation settings are copied from the instruction
        // before the feed is returned, so they are in place before any event arrives.
        sf.setCopyNamespaces(instruction.isCopyNamespaces());
        sf.setCopyAccumulators(instruction.isCopyAccumulators());
        // The imported schema, validation action and schema type are passed together.
        sf.setValidationOptions(
                instruction.getRetainedStaticContext().getImportedSchema(), instruction.getValidationAction(), instruction.getSchemaType());
        return sf;
    }

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        return makeComposingAction(watchManager, Out, context);
    }
}
