using System.Collections.Generic;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream
{
    public class Inversion
    {
        // This class represents an inversion of an expression with respect to the context item. The execution of the
        // expression will be represented as one or more streaming passes over the file. Each pass is represented
        // by a PushAction object, which defines the expression subtree that must be executed on that pass.

        private const int WATCH = 8;
        private const int ITEM_FEED = 16;

        private readonly IList<PushAction> route = new List<PushAction>();

        public static Inversion invertExpression(Expression exp, bool forGrouping)
        {
            // First look to see if we've already computed an inversion for this expression

            Inversion inversion = (Inversion)exp.getExtraProperty("inversion");
            // An inversion is cached on the expression under the key "inversion", so repeated
            // calls return the same object and forGrouping on a later call is ignored.
            if (inversion != null)
            {
                // we've already done this computation, reuse the result
                return inversion;
            }
            inversion = new Inversion();
            // Only consuming and motionless expressions can be inverted; any other sweep is
            // rejected below.
            Sweep sweep = Streamability.getSweep(exp);
            if (sweep == Sweep.CONSUMING)
            {
                PushAction pushAction = makePushAction(exp, forGrouping);
                inversion.append(pushAction);
                // A push action with its own watch maker ends the descent; otherwise the route
                // continues through the single consuming child.
                if (pushAction.watchMaker == null)
                {
                    processChildExpressions(exp, pushAction, inversion, forGrouping);
                }

                IList<PushAction> route = inversion.getRoute();
                // A route is usable only if its last step is a watch, because getWatch stops at
                // the first watch and needs one to build a trigger.
                if (route[route.Count - 1].pushMethod != WATCH)
                {
                    XPathException err = new XPathException("No streamable path found in expression " + exp.toShortString(), "SXST0060");
                    err.setLocator(exp.getLocation());
                    throw err;
                }
            }
            else if (sweep == Sweep.MOTIONLESS)
            {
                // A freshly created inversion has an empty route, so this branch always runs for
                // motionless expressions.
                if (inversion.getRoute().Count == 0)
                {
                    // There is no downward navigation to push for, causing the whole expression to be pushed as a single motionless subtree
                    PushAction pushAction = new PushAction
                    {
                        watchMaker = (watchManager, @out, context) =>
                        {
                            // The whole expression is evaluated by a motionless feed attached to
                            // an anchor pattern, so nothing below the context node needs watching.
                            MotionlessFeed copyOf = new MotionlessFeed(exp, @out, context);
                            return new Trigger(AnchorPattern.getInstance(), copyOf, context);
                        },
                        pushMethod = WATCH,
                        expression = Literal.makeEmptySequence()
                    };
                    inversion.append(pushAction);
                }
            }
            else
            {
                throw new IllegalStateException();
            }

            // Caching happens only after the route is complete and validated; a thrown error
            // leaves nothing cached.
            exp.setExtraProperty("inversion", inversion);
            return inversion;
        }

        private static void processChildExpressions(Expression parent,
            PushAction parentAction,
            Inversion route,
            bool forGrouping)
        {
            // The index counts every operand, including those with a different focus, so it stays
            // aligned with the adjunct's feed maker numbering.
            int index = 0;
            Expression streamedChild = null;

            foreach (Operand operand in parent.operands())
            {
                Expression child = operand.getChildExpression();
                // Operands with a new focus are not part of this pass and are skipped.
                if (operand.hasSameFocus())
                {
                    Sweep sweep = Streamability.getSweep(child);
                    if (sweep == Sweep.CONSUMING)
                    {
                        // A single streaming pass can follow only one consuming child, so a second
                        // one is an error.
                        if (streamedChild != null)
                        {
                            XPathException err = new XPathException("Expression " + parent.getExpressionName() + " has more than one subexpression that reads descendants. " + "The first is " + streamedChild + "; the second is " + child, "SXST0060");
                            err.setLocator(parent.getLocation());
                            throw err;
                        }

                        PushAction childAction = makePushAction(child, forGrouping);
                        route.append(childAction);
                        // The parent's feed maker is chosen by the position of the child being
                        // streamed, which is also recorded in streamingChildSequence.
                        parentAction.feedMaker = parentAction.adjunct.getFeedMaker(index);
                        parentAction.streamingChildSequence = index;
                        if (childAction.watchMaker == null)
                        {
                            processChildExpressions(child, childAction, route, forGrouping);
                        }

                        streamedChild = child;
                    }
                    else if (child is ContextItemExpression)
                    {
                        PushAction childAction = new PushAction
                        {
                            expression = child,
                            pushMethod = WATCH,
                            watchMaker = (watchManager, @out, context) =>
                            {
                                CopyOfFeed copyOf = new CopyOfFeed(watchManager, @out, context);
                                return new Trigger(AnchorPattern.getInstance(), copyOf, context);
                            }
                        };
                        route.append(childAction);
                        parentAction.feedMaker = parentAction.adjunct.getFeedMaker(index);
                        parentAction.streamingChildSequence = index;
                    }
                    else if (sweep != Sweep.MOTIONLESS)
                    {
                        // Free-ranging or otherwise non-motionless children with the same focus
                        // cannot be streamed.
                        throw new IllegalStateException();
                    }
                }

                index++;
            }
        }

        private static PushAction makePushAction(Expression exp, bool forGrouping)
        {
            Configuration config = exp.getConfiguration();
            Operand consuming = Streamability.getConsumingOperand(exp);
            PushAction pushAction = new PushAction();
            pushAction.expression = exp;
            pushAction.adjunct = StreamingAdjunct.makeStreamingAdjunct(config, exp);
            // Lookup order matters: a watch maker from the adjunct wins, then an item feed if
            // there is a consuming operand, and only then a pattern-based copy.
            pushAction.watchMaker = pushAction.adjunct.getWatchMaker(forGrouping);
            if (pushAction.watchMaker != null)
            {
                exp.setEvaluationMethod(WATCH);
                pushAction.pushMethod = WATCH;
                return pushAction;
            }

            if (consuming != null)
            {
                pushAction.pushMethod = ITEM_FEED;
                exp.setEvaluationMethod(ITEM_FEED);
                return pushAction;
            }

            IList<string> warnings = new List<string>();
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(exp, config, warnings);

            if (selection != null)
            {
                if (!forGrouping)
                {
                    // For internal reasons, we generate an implicit copy in the case where the E
                    // expression references a variable bound outside of E. There might be cases
                    // where this is unnecessary (if the downward selection doesn't actually use
                    // the variable), but we don't do that analysis, except in the case where we
                    // are capturing the current group.
                    config.getLogger().warning("** Warning: implicit copy generated for " + exp.toShortString() + " at line " + exp.getLocation().getLineNumber() + " **");
                }

                // Only a current-group call in a grouping context captures the whole group; a
                // non-short-circuit & is used but both operands are plain booleans.
                bool matchWholeGroup = (exp is CurrentGroupCall & forGrouping);
                pushAction.watchMaker = (watchManager, @out, context) =>
                {
                    Trigger watch = CopyOfFeed.getWatch(@out, selection, watchManager, context);
                    watch.setMatchCurrentGroup(matchWholeGroup);
                    return watch;
                };

                pushAction.pushMethod = WATCH;
                return pushAction;
            }

            // Reached when no watch maker, consuming operand or streaming pattern exists.
            throw new XPathException("No watch found for " + exp.toShortString());
        }

        /**
     * Make a copy of this inversion
     *
     * @return the copy
     */
        public Inversion copy()
        {
            Inversion newAction = new Inversion();
            // The copy has its own list but shares the PushAction objects with the original.
            ListUtils.AddAll(newAction.route, route);
            return newAction;
        }

        /**
     * Add a PushAction to the end of this Inversion. A PushAction represents a downward expression execution step
     * which can be used in a template invocation or similar.
     *
     * @param action the action to be performed
     */
        public void append(PushAction action)
        {
            route.Add(action);
        }

        /**
     * Add a PushAction at the start of this Inversion. A PushAction represents a downward expression execution step
     * which can be used in a template invocation or similar.
     *
     * @param action the action to be performed
     */
        public void prepend(PushAction action)
        {
            route.Insert(0, action);
        }

        /**
     * Get the ordered collection of PushActions in this Inversion
     *
     * @return a list of PushActions, which represent the logical steps of the E expression,
     * in evaluation order
     */
        public IList<PushAction> getRoute()
        {
            return route;
        }

        /**
     * Get a watch for the route of this inversion from its parentFeed
     *
     * @param parentFeed      the feed that items from the current action are pushed to
     * @param context         the XPath evaluation context
     * @return a constructed Watch that processes the expression for this Inversion
     */
        public Trigger getWatch(WatchManager watchManager, ItemFeed parentFeed, XPathContext context)
        {
            // Actions are applied in route order: each item feed wraps the feed built so far, and
            // the first watch consumes that feed and ends the loop, so actions after it are
            // ignored.
            foreach (PushAction action in getRoute())
            {
                int method = action.pushMethod;
                FeedMaker feedMaker = action.feedMaker;
                Expression exp = action.getExpression();

                if (method == ITEM_FEED)
                {
                    if (feedMaker == null)
                    {
                        XPathException error =
                            new XPathException("Streaming is not possible for " + exp.getExpressionName() +
                                               " expression. (No feedMaker available for item feed)", "SXST0060");
                        error.setLocator(exp.getLocation());
                        throw error;
                    }

                    parentFeed = feedMaker.makeItemFeed(watchManager, parentFeed, context);
                }
                else if (method == WATCH)
                {
                    WatchMaker watchMaker = action.watchMaker;
                    if (watchMaker == null)
                    {
                        XPathException error =
                            new XPathException("Streaming is not possible for " + exp.getExpressionName() +
                                               " expression. (Internal error: watch action with no watch maker)",
                                "SXST0060");
                        error.setLocator(exp.getLocation());
                        throw error;
                    }

                    // The elaborator is prepared before the watch is built, since the watch will
                    // evaluate the expression.
                    exp.makeElaborator();
                    Trigger downwardTrigger = watchMaker.Invoke(watchManager, parentFeed, context);
                    return downwardTrigger;
                }
                else
                {
                    throw new IllegalStateException("unknown push method " + method);
                }
            }

            // A route with no watch falls through to a trigger whose pattern uses the error type,
            // giving a trigger built on the accumulated feed.
            return new Trigger(new ItemTypePattern(ErrorType.getInstance()), parentFeed, context);
        }

        /**
     * Produce diagnostic explanation of the route map
     *
     * @param config the Saxon configuration
     */
        public void explain(Configuration config)
        {
            ExpressionPresenter presenter = new ExpressionPresenter(config);
            explain(presenter);
            presenter.close();
        }

        /**
     * Produce diagnostic explanation of the route map
     *
     * @param out the expression presenter (data output stream)
     */
        public void explain(ExpressionPresenter @out)
        {
            @out.startElement("streamingRoute");
            // Printed from the last action back to the first, i.e. from the innermost step
            // outward.
            for (int i = route.Count - 1; i >= 0; i--)
            {
                PushAction action = route[i];
                @out.startSubsidiaryElement("expression");
                @out.emitAttribute("name",
                    action.getExpression() == null ? "*unknown*" : action.getExpression().getExpressionName());
                @out.emitAttribute("method", getMethodName(action.pushMethod));
                @out.endSubsidiaryElement();
            }

            @out.endElement();
        }

        private string getMethodName(int pushMethod)
        {
            switch (pushMethod)
            {
                case WATCH:
                    return "watch";
                case ITEM_FEED:
                    return "itemFeed";
                default:
                    // Unknown methods are shown by their numeric value.
                    return pushMethod.ToString();
            }
        }

        /**
     * An instance of this class defines how a particular path fragment (XPath step) is to be
     * drilled down or followed in a streaming pass. It specifies a method to be used to
     * accept or reject elements and follow any descendants.
     */
        public sealed class PushAction
        {
            public Expression expression;
            // In some expressions more than one pushable subexpression has streaming access, but it can only
            // push one. This field identifies the one that is being pushed.
            public int streamingChildSequence;
            public StreamingAdjunct adjunct;
            public int pushMethod; // one of WATCH, ITEM_FEED

            // If pushMethod is ITEM_FEED, a builder that constructs a feed of items
            public FeedMaker feedMaker;

            // If pushMethod is WATCH, a watch that captures selected nodes and builds the tree to run the expression
            public WatchMaker watchMaker;

            public Expression getExpression()
            {
                return expression;
            }
        }
    }
}
