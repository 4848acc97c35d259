using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Executes <code>xsl:for-each-group</code> when the grouping is group-adjacent or group-starting-with or group-ending-with, i.e.
    /// where the group of an item depends on its arrival order relative to other items.
    ///
    /// <para>As well as group-adjacent, group-starting-with, and group-ending-with, this class is also used for the four group
    /// keywords without the "-starting" or "-ending" or "-adjacent", because from the point of view of this class
    /// they are identical. An instance of this class is always used when grouping-size is specified.</para>
    /// </summary>

    public class ForEachGroupPartitionAction : ItemFeed
    {

        private readonly WatchManager watchManager;

        protected internal XPathContext bodyContext;
        private GroupBoundaryTester boundaryTester;

        private ItemFeed currentGroupFeed;

        private readonly XPathContext populationContext;

        private readonly Expression action;

        private Inversion inversion;

        private readonly bool actionIsConsuming;
        /// <summary>
        /// Each group replaces this list when it starts. Later members of the group re-anchor only
        /// the triggers that match current-group().
        /// </summary>
        private IList<Watch> currentGroupWatches;                // set in push-streaming mode when the action in consuming and we're using indirect matching

        /// <summary>
        /// Once set to true, this flag is never reset, so it stays true for every later group.
        /// </summary>
        public bool feedAppliesToWholeGroup;
        /// <summary>
        /// The action starts closed. open() clears the flag and close() sets it again, so closing a
        /// second time does nothing.
        /// </summary>
        private bool closed = true;

        private bool closeAtEndElement;         // Records whether to close the feed at the end of the group. May not be (not always) the case
                                                // when the filter singles out individual elements in the group.
        private NodeInfo anchorNode;            // anchor node used when a watch uses the !key() qualifier
        private Watch thisGroupWatch;           // Watch used for detecting matches within the contents of the group.
        private WatchManager.GroupingScope currentGroupingScope;

        /// <summary>
        /// Execute <code>xsl:for-each-group</code> where the grouping is group-adjacent or group-starting-with or group-ending-with
        /// </summary>
        /// <param name="watchManager">the manager for watches</param>
        /// <param name="expression">the expression being evaluated (xsl:for-each-group)</param>
        /// <param name="result">the result feed</param>
        /// <param name="context">the dynamic context</param>
        public ForEachGroupPartitionAction(WatchManager watchManager, ForEachGroup expression, ItemFeed result, XPathContext context)
          : base(expression, result, context)
        {
            this.watchManager = watchManager;
            action = expression.getActionExpression();
            // This decides between streaming items into a feed for each group and evaluating the
            // action eagerly as each group starts.
            actionIsConsuming = Streamability.getSweep(action) == Sweep.CONSUMING;

            populationContext = context.newMinorContext();
        }

        public void setInversion(Inversion inversion)
        {
            this.inversion = inversion;
        }

        protected internal Inversion getInversion()
        {
            return inversion;
        }

        //@Override
        public override void open(Terminator terminator)
        {
            base.open(terminator);
            // The body context must exist before any item arrives. startNewGroup and the
            // non-consuming path both cast its iterator.
            makeBodyContext();
            populationContext.setCurrentIterator(new ManualIterator());
            // The boundary tester reads the population focus, so that focus must be set up first.
            boundaryTester = ForEachGroupAdjunct.makeBoundaryTester((ForEachGroup)getExpression(), populationContext);
            closed = false;
        }

        protected internal void makeBodyContext()
        {
            bodyContext = getContext().newContext();
            ManualGroupIterator iter = new ManualGroupIterator(null, 0);
            bodyContext.setCurrentIterator(iter);
            ((XPathContextMajor)bodyContext).setCurrentGroupIterator(iter);
        }

        //@Override
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            ManualIterator focus = (ManualIterator)populationContext.getCurrentIterator();
            focus.setContextItem(node);
            focus.incrementPosition();
            anchorNode = (NodeInfo)node;
            // The tester must be notified exactly once per item, after the focus has moved to that
            // item, because it decides whether this item starts a new group.
            bool startsNewGroup = boundaryTester.notifyItem();
            if (actionIsConsuming)
            {
                if (startsNewGroup)
                {
                    startNewGroup(node);
                    // The first member of a group always ends its element event on the group feed.
                    // Later members do so only if the pattern covers the whole group.
                    closeAtEndElement = true;
                    return currentGroupFeed.startSelectedParentNode(node, locationId);
                }
                else
                {
                    ((ManualGroupIterator)bodyContext.getCurrentGroupIterator()).appendToCurrentGroup(node);
                    // currentGroupWatches is set by startNewGroup. This relies on the first
                    // consuming item having started a group.
                    foreach (Watch w in currentGroupWatches)
                    {
                        if (w is Trigger && ((Trigger)w).isMatchCurrentGroup())
                        {
                            w.setAnchorNode(node);
                        }
                    }
                    closeAtEndElement = feedAppliesToWholeGroup || false;
                    return currentGroupFeed.startSelectedParentNode(node, locationId);
                }
            }
            else
            {   // push-processing atomic values, or evaluating action eagerly
                maybeStartNewGroup(node, startsNewGroup);
                return null;
            }
        }

        private void maybeStartNewGroup(Item node, bool startNewGroup)
        {
            if (startNewGroup)
            {
                // Create an iterator over the items in the group
                ManualIterator iter = (ManualIterator)bodyContext.getCurrentIterator();
                iter.setContextItem(node);
                iter.incrementPosition();
                // Evaluate the group instructions
                ItemFeed.processItems(action.iterate(bodyContext), getNextOutputter());
            }
        }

        //@Override
        public override void append(Item node)
        {
            // Note: because this class pushes items to the action expression (or sub-feed), we can't
            // handle the case where the population expression delivers overlapping nodes.

            // initialize population focus to this node
            ManualIterator focus = (ManualIterator)populationContext.getCurrentIterator();
            focus.setContextItem(node);
            focus.incrementPosition();
            bool startsNewGroup = boundaryTester.notifyItem();


            if (actionIsConsuming)
            {
                if (startsNewGroup)
                {
                    startNewGroup(node);
                }
                currentGroupFeed.append(node);
            }
            else
            {   // push-processing atomic values, or evaluating action eagerly
                maybeStartNewGroup(node, startsNewGroup);
            }
        }

        /// <summary>
        /// Notification that a new group is starting. This normally sets up a new (empty) feed for the new group.
        /// If the population arrives as nodes, it also captures information relating to triggers in the sub-pipeline.
        /// That is a complex area: this implementation takes the view that when a group starts, we create the feed
        /// for the whole group; but that decision is not made explicit.
        /// </summary>
        /// <param name="node">the item arriving that triggers the start of the new group</param>

        private void startNewGroup(Item node)
        {
            Pattern pattern;
            // Close the feed down for the previous group

            if (currentGroupFeed != null)
            {
                // The previous group's scope is ended and its feed closed before the next group's
                // scope opens, so its watches do not capture events from the new group.
                watchManager.endGroupingScope(currentGroupingScope);
                watchManager.stopCapturingGroupingWatches(currentGroupingScope);
                currentGroupFeed.close();
            }
            if (thisGroupWatch != null)
            {
                // A watch registered by the previous group is removed here. It is not cleared, so
                // the same watch may be removed again at the next group boundary.
                watchManager.removeWatch(thisGroupWatch);
            }

            currentGroupingScope = watchManager.startGroupingScope();
            watchManager.startCapturingGroupingWatches(currentGroupingScope);

            // Notify the body iterator of the new group
            ManualGroupIterator iter = (ManualGroupIterator)bodyContext.getCurrentIterator();
            iter.setContextItem(node);
            // This is here to increment the implicit iterator position(). It shouldn't matter
            // anyway, because streamed execution of position() should return _not_ the position in the group
            iter.incrementPosition();
            iter.startNewCurrentGroup(node);

            // current-grouping-key() has a value only for group-adjacent. The other groupings
            // leave it unset.
            if (boundaryTester is GroupAdjacentTester)
            {
                iter.setCurrentGroupingKey(((GroupAdjacentTester)boundaryTester).getCurrentGroupingKey());
            }

            if (node is FleetingNode)
            {
                // Node-processing push-processing mode, where watches can be dynamically added to the pipeline

                ItemFeed inputFeed = new NoOpenOrCloseFeed(getResultFeed(), bodyContext);
                Trigger newWatch = getInversion().getWatch(watchManager, inputFeed, bodyContext);
                pattern = newWatch.getSelection();

                ItemFeed action = newWatch.getAction();

                if (pattern.matchesCurrentGroup())
                {
                    feedAppliesToWholeGroup = true;
                }

                bool needToOpenFeed = false;
                if (pattern is AnchorPattern)
                {
                    currentGroupFeed = action;
                }
                else
                {
                    FilteringFeed.Filter selectionFilter = new FilteringFeed.FilterLambda((item, position) =>
                    {
                        return pattern.matchesBeneathAnchor((NodeInfo)item, anchorNode,
                            bodyContext)
                            ? FilteringFeed.FilterResult.MATCHES
                            : FilteringFeed.FilterResult.SKIP;
                    });
                    currentGroupFeed = new FilteringFeed(watchManager,
                        action, getContext(), (FilteringFeed.Filter)selectionFilter);
                    if (pattern is AncestorQualifiedPattern)
                    {
                        watchManager.addWatch(newWatch, true);
                        // Feeds that are registered as watches are not opened here. Every other
                        // feed is opened now.
                        needToOpenFeed = true;
                        thisGroupWatch = newWatch;
                    }
                }
                if (!needToOpenFeed)
                {
                    currentGroupFeed.open(getTerminator());
                }
            }
            else
            {
                // Processing atomic values: new feed for each group
                currentGroupFeed = new NoOpenOrCloseFeed(findCurrentGroupFeed(), bodyContext);
                currentGroupFeed.open(getTerminator());
            }
            currentGroupWatches = currentGroupingScope.watches;
            // Capturing stays on until the next group starts or close() runs; only the scope's
            // active flag is cleared.
            currentGroupingScope.isActive = false;
        }

        /// <summary>
        /// Used in push-processing mode when processing atomic values, when streamability does not imply that
        /// we ought to use the streamed push-processing feed. We don't need a new feed for each group; we
        /// just need get the _existing_ feed for the group on which the <code>current-group()</code> function
        /// is applied in the action.
        /// </summary>
        /// <returns>the ItemFeed representing the entry point of the action pipeline for the current group</returns>
        private ItemFeed findCurrentGroupFeed()
        {
            ItemFeed inputFeed = new NoOpenOrCloseFeed(getResultFeed(), bodyContext);
            Trigger newWatch = getInversion().getWatch(watchManager, inputFeed, bodyContext);
            ItemFeed action = newWatch.getAction();
            // Follows result feeds along the chain until it reaches the current-group() call. If
            // the chain has no such call, the walk does not stop there.
            while (!(action.getExpression() is CurrentGroupCall))
            {
                action = action.getResultFeed();
            }
            return action;
        }

        //@Override
        public override void endSelectedParentNode(Location locationId)
        {
            if (currentGroupFeed != null && closeAtEndElement)
            {
                currentGroupFeed.endSelectedParentNode(locationId);
            }
        }

        //@Override
        public override void close()
        {
            // Guards against a second close, and against closing when no group ever started.
            if (currentGroupFeed != null && !closed)
            {
                closed = true;
                watchManager.endGroupingScope(currentGroupingScope);
                watchManager.stopCapturingGroupingWatches(currentGroupingScope);
                currentGroupFeed.close();
            }
            base.close();
        }
    }
}
