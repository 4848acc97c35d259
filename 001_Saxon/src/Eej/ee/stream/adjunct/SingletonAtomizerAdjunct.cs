/*
 * Builds the watch for a singleton atomizer during streaming. The atomizer's base expression is
 * turned into a streaming pattern. When that succeeds, each watch pairs the pattern with a
 * TypedValueFeed in a Trigger that takes the watch manager's pipeline configuration. If no pattern
 * can be made, the watch maker is null.
 */
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
    /// <summary>
    /// This is an adjunct for streaming used when a penultimate step in a path expression
    /// is atomized, e.g. A//B/exactly-one(data(C)), or A//exactly-one(data(B/C))
    /// </summary>
    public class SingletonAtomizerAdjunct : StreamingAdjunct {

        public override WatchMaker getWatchMaker(bool forGrouping) {
            Expression selectorExp = ((SingletonAtomizer) getExpression()).getBaseExpression();
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(selectorExp, getConfiguration(), null);
            if (selection != null) {
                return new WatchMaker((watchManager, @out, context) => {
                    TypedValueFeed action = new TypedValueFeed(@out, context);
                    Trigger trigger = new Trigger(selection, action, context);
                    trigger.setPipelineConfiguration(watchManager.getPipelineConfiguration());
                    return trigger;
                });
            } else {
                return null;
            }
        }
    }
}
