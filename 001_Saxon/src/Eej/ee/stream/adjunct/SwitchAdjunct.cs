/*
 * Streams a switch expression by evaluating its subject once per run and then handling only the
 * selected branch. The watch maker picks the case (or the otherwise branch) through the case map.
 * A consuming branch is inverted into a streaming watch that is cached per branch operand; any
 * other branch is evaluated at once and its items are written straight to the output.
 * makeTransmissionFlow and makeItemFeed reuse this machinery.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using SwitchExpression = Saxon.Eej.ee.optim.SwitchExpression;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
 * A switch expression involving streaming
 */
    public class SwitchAdjunct : TransmissionAdjunct
    {

        /// <summary>
        /// Caches each consuming branch's inversion by its operand, so a branch is inverted at most
        /// once per adjunct; the cache is rebuilt whenever the expression is set.
        /// </summary>
        private IDictionary<Operand, Inversion> actionInversions;

        /// <summary>
        /// The base expression must be set first, because the cache's initial size is read from the
        /// new expression's case map.
        /// </summary>
        public override void setExpression(Expression expression) {
            base.setExpression(expression);
            actionInversions = new Dictionary<Operand, Inversion>(
                        ((SwitchExpression)getExpression()).getCaseMap().Count);
        }
        
        public override WatchMaker getWatchMaker(bool forGrouping) {

            SwitchExpression exp = (SwitchExpression)getExpression();
            // The output is opened once here with a Terminator and then wrapped in NoOpenFeed, so
            // that the branch's own feed does not open it again.
            return (watchManager, @out, context) => {
                @out.open(new Terminator());
                @out = new NoOpenFeed(@out, context);
                Operand choiceOperand;
                // An empty subject selects the otherwise branch; otherwise the subject's match
                // key, built with the switch's collation and the implicit timezone, picks the
                // case, again falling back to otherwise when no case matches.
                AtomicValue subject = (AtomicValue)exp.getSubjectExpression().evaluateItem(context);
                if (subject == null)
                {
                    // empty sequence
                    choiceOperand = exp.getOtherwiseOperand();
                }
                else
                {
                    AtomicMatchKey amk = subject.getXPathMatchKey(
                            exp.getCollation(), context.getImplicitTimezone(), 31);
                    var caseMap = exp.getCaseMap();
                    if (caseMap.ContainsKey(amk))
                    {
                        choiceOperand = exp.getAction(MapUtils.Get(caseMap, amk));
                    }
                    else
                    {
                        choiceOperand = exp.getOtherwiseOperand();
                    }
                }

                Expression choice = choiceOperand.getChildExpression();
                // Only a consuming branch reads the streamed input, so only that kind needs an
                // inverted watch; it is built on first use and reused on later runs.
                if (Streamability.getSweep(choice) == Sweep.CONSUMING)
                {
                    Inversion inversion = MapUtils.Get(actionInversions, choiceOperand);
                    if (inversion == null)
                    {
                        inversion = Inversion.invertExpression(choice, forGrouping);
                        MapUtils.Put(actionInversions, choiceOperand, inversion);
                    }
                    return inversion.getWatch(watchManager, @out, context);
                }
                else
                {
                    // A non-consuming branch is evaluated immediately. The returned trigger uses
                    // an ErrorType pattern and an opaque filter, so no streamed items reach the
                    // output through it.
                    SequenceTool.supply(choice.iterate(context), @out.append);
                    return new Trigger(new ItemTypePattern(ErrorType.getInstance()), new FilteringFeed(watchManager, @out, context, FilteringFeed.OpaqueFilter), context);
                }
            };
        }

        /// <summary>
        /// Builds the transmission flow from the same watch maker, without grouping; if no watch
        /// maker exists this raises XTSE3430.
        /// </summary>
        public override Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp, ItemFeed @out, XPathContext context) {
            var watchMaker = getWatchMaker(false);
            if (watchMaker != null) {
                return watchMaker(watchManager, @out, context);
            } else {
                throw new XPathException("Choose expression too complex for streaming", "XTSE3430");
            }
        }

        /// <summary>
        /// Item feeds are delegated to the feed maker obtained for argument -1.
        /// </summary>
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return getFeedMaker(-1).makeItemFeed(watchManager, @out, context);
        }
    }
}
