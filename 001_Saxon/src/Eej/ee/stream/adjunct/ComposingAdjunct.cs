/*
 * Builds the watch makers for expressions whose consuming operand supplies items to a composing
 * action. If the consuming operand's select expression can be turned into a streaming pattern, a
 * Trigger on that pattern drives the action. If not, the select expression's own
 * TransmissionAdjunct feeds the action, but only when its posture is incremental. In every other
 * case no watch maker is produced.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct;

/*
 * This is the superclass for the adjunct of an expression (or instruction) that can return
 *  a streamable temporary tree.
 */

public abstract class ComposingAdjunct : StreamingAdjunct {

    /// <summary>
    /// Subclasses supply the feed that receives the selected items. Each returned lambda calls it
    /// separately, so every use of the watch maker gets a fresh feed built with that call's watch
    /// manager, output and context.
    /// </summary>
    public abstract ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed Out, XPathContext context);

    public override WatchMaker getWatchMaker(bool forGrouping) {
        Operand usage = Streamability.getConsumingOperand(getExpression());
        Expression select = usage?.getChildExpression() ;
        if (select == null) {
            return null; // can't actually happen
        }

        // A non-null pattern means the selected nodes can be recognised as events arrive, so each
        // match fires the composing action through a Trigger.
        Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, getConfiguration(), null);
        if (selection != null) {
            return (watchManager, Out, context) => {
                var pipe = watchManager.getPipelineConfiguration();
                var action = makeComposingAction(watchManager, Out, context);
                var trigger = new Trigger(selection, action, context);
                // The trigger takes its pipeline configuration from the watch manager that is
                // current when the lambda runs.
                trigger.setPipelineConfiguration(pipe);
                return trigger;
            };
        } else {
            var mode = Streamability.getPosture(select);
            // Without a pattern, only an incremental posture can be passed through a transmission
            // flow. Any other posture, or an adjunct that is not a TransmissionAdjunct, ends with
            // null.
            bool handled = Streamability.isIncrementalPosture(mode);
            if (handled) {
                StreamingAdjunct adjunct = makeStreamingAdjunct(getConfiguration(), select);
                if (adjunct is TransmissionAdjunct ta) {
                    return (watchManager, Out, context) => {
                        ItemFeed action = makeComposingAction(watchManager, Out, context);
                        return ta.makeTransmissionFlow(watchManager, select, action, context);
                    };
                }
            }
            return null;
        }
    }
}
