/*
 * Streams a filter expression made of a select expression and a predicate. It decides whether the
 * expression is streamable, whether it can become a streaming pattern, and which feed to build at
 * run time. setExpression records whether the predicate depends on last(). If it does,
 * getFeedMaker builds a buffering feed. Otherwise each item is tested on its own through a
 * PredicateFilter, which the base class's filtering feed calls.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;
using static Saxon.Eej.ee.stream.feed.FilteringFeed;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FilterExpressionAdjunct: FilteringAdjunct
    {

        /// <summary>
        /// True when the predicate's dependencies include DEPENDS_ON_LAST. It is set by
        /// setExpression, so it is only meaningful after that call.
        /// </summary>
        internal bool isBuffering;

        public override void setExpression(Expression expression)
        {
            base.setExpression(expression);
            isBuffering = (((FilterExpression)getExpression()).getActionExpression().getDependencies() & StaticProperty.DEPENDS_ON_LAST) != 0;
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            FilterExpression fe = (FilterExpression)getExpression();
            Expression select = fe.getSelectExpression();
            Expression predicate = fe.getActionExpression();
            // The select is analysed against the outer context. Its posture then becomes the
            // context posture for the predicate, which is evaluated with each selected item as
            // context. A motionless predicate leaves the result equal to the select's own posture
            // and sweep. Any other predicate makes the whole expression roaming and free-ranging.
            PostureAndSweep p1 = Streamability.getStreamability(select, contextInfo, reasons);
            ContextItemStaticInfoEE cit2 = new ContextItemStaticInfoEE(select.getItemType(), false, p1.getPosture());
            PostureAndSweep p2 = Streamability.getStreamability(predicate, cit2, reasons);
            if (p2.getSweep() == Sweep.MOTIONLESS)
            {
                return p1;
            }
            if (reasons != null)
            {
                reasons.Add("Predicate [" + predicate.toShortString() + "] at line " + predicate.getLocation().getLineNumber() + " is not motionless");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        public override Pattern toStreamingPattern(Configuration config)
        {
            FilterExpression fe = (FilterExpression)getExpression();
            TypeHierarchy th = config.getTypeHierarchy();
            Expression select = fe.getSelectExpression();
            Expression predicate = fe.getFilter();
            // Here the predicate is checked with the default context info, not with the select's
            // posture as in computeStreamability. Each of the following checks returns null,
            // meaning no streaming pattern is offered for this filter.
            PostureAndSweep p = Streamability.getStreamability(predicate, ContextItemStaticInfoEE.DEFAULT, null);
            if (p.getSweep() != Sweep.MOTIONLESS)
            {
                return null; // filter must be motionless
            }
            Pattern basePattern = Streamability.toStreamingPattern(select, config);
            if (basePattern == null)
            {
                return null;
            }
            if (fe.isPositional(th))
            {
                // positional predicates aren't supported
                return null;
            }
            // A reference to a local variable anywhere in the filter also rules out a pattern.
            if (ExpressionTool.containsLocalVariableReference(fe))
            {
                return null;
            }
            return new BasePatternWithPredicate(basePattern, predicate);
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            return new PredicateFilter(((FilterExpression)getExpression()).getActionExpression(), context);
        }
        private class PredicateFilter : FilteringFeed.Filter
        {
            private readonly Expression predicate;
            private readonly XPathContext context;
            private readonly ManualIterator iter;

            public PredicateFilter(Expression predicate, XPathContext context)
            {
                this.predicate = predicate;
                // A minor context whose current iterator is a ManualIterator lets matches set the
                // context item and position before each predicate evaluation. This avoids building
                // a new context for every item. The same context and iterator are reused for all
                // items.
                this.context = context.newMinorContext();
                this.iter = new ManualIterator();
                this.context.setCurrentIterator(iter);
            }

            public FilteringFeed.FilterResult matches(Item item, int position)
            {
                iter.setContextItem(item);
                iter.setPosition(position);
                // The position is passed along so that a numeric predicate value can be compared
                // with it. If the predicate value does not select this item, the item is skipped.
                if (!FilterIterator.testPredicateValue(predicate.iterate(context), position, predicate))
                {
                    return FilterResult.SKIP;
                }
                return FilterResult.MATCHES;
            }
        }

        public override FeedMaker getFeedMaker(int arg)
        {
            FilterExpression fe = (FilterExpression)getExpression();
            // When the predicate uses last(), a BufferingFilterExpressionFeed is built instead of
            // the item-by-item filter. The watch manager passed to the delegate is not used in
            // this case.
            if (isBuffering) {

                return new FeedMakerDelegate((watchManager, @out, context) => {
                    return new BufferingFilterExpressionFeed(getExpression(), @out, context);
                });
            } else {
                return base.getFeedMaker(arg);
            }
        }
    }
}
