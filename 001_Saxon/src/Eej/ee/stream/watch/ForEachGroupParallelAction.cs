using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Executes <code>xsl:for-each-group</code><p>This class does the grouping. Each item that arrives is appended
    /// to the grouping buffer of the appropriate group, which is identified by means of a grouping
    /// key. Then the each item is sent to a
    /// corresponding feed, again identified using the grouping key. Note that if the xsl:for-each-group
    /// instruction changes the document sequence (which is true if the select/population expression isn't
    /// really streamable), then all hell breaks loose with the grouping and sorting.</p></summary>
    public class ForEachGroupParallelAction : ForEachAction
    {

        /// <summary>
        /// Maps each distinct comparison key to its group, so an item that arrives later with an
        /// equal key joins the group that already exists.
        /// </summary>
        private readonly Dictionary<CompositeAtomicKey, GroupInfo> groups = new Dictionary<CompositeAtomicKey, GroupInfo>();
        /// <summary>
        /// Holds the groups in the order they were first created; close() replays their buffered
        /// output in this order, so results come out in order of first appearance, not in
        /// dictionary order.
        /// </summary>
        private readonly IList<GroupInfo> groupList = new List<GroupInfo>();

        private class GroupInfo
        {
            public XPathContext bodyContext;
            public ItemFeed feed;
            public FeedToEventBuffer outputter;
            public IList<Watch> watchList;
            public WatchManager.GroupingScope scope;
        }

        private readonly XPathContext populationContext;
        private readonly StringCollator collator;
        private readonly int implicitTimezone;

        /// <summary>
        /// Starts at 1 and goes up by one for each new group, so the first group gets number 1, the
        /// second gets 2, and so on.
        /// </summary>
        private int groupSequence = 1;
        /// <summary>
        /// This is non-null only between a consuming startSelectedParentNode and the matching
        /// endSelectedParentNode. getGroupingKey rejects any new item that arrives while it is set.
        /// </summary>
        private ItemFeed currentItemFeed;

        /// <summary>
        /// If true, the whole sequence of key values forms a single key. If false, each distinct
        /// value puts the item into a separate group.
        /// </summary>
        private readonly bool compositeKeys;

        /// <summary>
        /// This is the most recent parent node that started a group. The filter lambdas read it
        /// when they run, not when they are created.
        /// </summary>
        private NodeInfo anchorNode;

        public ForEachGroupParallelAction(WatchManager watchManager, ForEachGroup expression, ItemFeed result, XPathContext context)
          : base(watchManager, expression, result, context)
        {
            // Uses a separate minor context so that changing the focus to evaluate the grouping
            // key does not disturb the caller's context.
            populationContext = context.newMinorContext();
            collator = expression.getCollation();
            implicitTimezone = context.getImplicitTimezone();
            compositeKeys = expression.isComposite();
        }

        //@Override
        public override void open(Terminator terminator)
        {
            base.open(terminator);
            // getGroupingKey casts the current iterator to ManualIterator, so open() must run
            // before any item arrives.
            populationContext.setCurrentIterator(new ManualIterator());
        }

        /**
         * Evaluate the grouping key. Because grouping keys are allowed to be undefined or overlapping,
         * we return a list of keys. The normal case is that it returns a list of size one.
         *
         * <p>The grouping key is the atomized value of the grouping key expression. The comparisonKey
         * is set from this atomized value rather than the original expression value because really it is
         * all about comparing atomized values. Without this change
         * test streaming/forEachGroup-017 failed.</p>
         */

        private AtomicArray getGroupingKey(Item node, IList<AtomicMatchKey> comparisonKey)
        {
            // An item that arrives while a parent node's feed is still open would be nested inside
            // it. This code cannot route nested items to groups, so it raises an error.
            if (currentItemFeed != null)
            {
                throw new XPathException("xsl:for-each-group can't handle overlapping (crawling) nodes");
            }
            ManualIterator focus = (ManualIterator)populationContext.getCurrentIterator();
            focus.setContextItem(node);
            // Raises the position by one for each item, so position() in the key expression counts
            // items in order of arrival.
            focus.incrementPosition();
            AtomicSequence key = new AtomicArray(((ForEachGroup)getExpression()).getGroupingKey().iterate(populationContext));
            foreach (AtomicValue val in key)
            {
                // Builds one match key per atomized value, in the same order as the values, so
                // index m here matches itemAt(m) in the callers.
                comparisonKey.Add(val.getXPathMatchKey(collator, implicitTimezone, 31));
            }
            return (AtomicArray)key;
        }

        //@Override
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            IList<AtomicMatchKey> comparisonKey = new List<AtomicMatchKey>();
            var groupingKey = getGroupingKey((Item)node, comparisonKey);

            // Set before any group feed is created, so the filter lambdas that run below see this
            // node as the anchor.
            anchorNode = (NodeInfo)node;

            // We are going to iterate over the groupingKey twice. It's either an AtomicValue 
            // (normal case) or an AtomicSequence. In either case we can call "iterate()". It means
            // we get a new iterator each time, but at least we don't need tests in the main path
            // to see which iterator is needed.

            IList<CompositeAtomicKey> compositeKeys;
            IList<AtomicValue> atomicKeys = null;
            if (this.compositeKeys)
            {
                compositeKeys = new List<CompositeAtomicKey>(1);
                compositeKeys.Add(new CompositeAtomicKey(comparisonKey));
            }
            else
            {
                compositeKeys = new List<CompositeAtomicKey>(comparisonKey.Count);
                atomicKeys = new List<AtomicValue>();
                // avoid making duplicate entries
                ISet<AtomicMatchKey> seen = new HashSet<AtomicMatchKey>();
                int m = 0;
                foreach (var amk in comparisonKey)
                {
                    if (seen.Add(amk))
                    {
                        IList<AtomicMatchKey> amkList = new List<AtomicMatchKey>(1);
                        amkList.Add(amk);
                        compositeKeys.Add(new CompositeAtomicKey(amkList));
                        atomicKeys.Add((AtomicValue)groupingKey.itemAt(m));
                    }
                    // Increases even for duplicates, so it stays in step with positions in
                    // groupingKey and not with the deduplicated list.
                    m++;
                }
            }

            Receiver result = null;
            IList<ItemFeed> groupFeeds = new List<ItemFeed>();
            int n = 0;
            foreach (CompositeAtomicKey compositeKey in compositeKeys)
            {
                AtomicSequence groupKey;
                if (!this.compositeKeys)
                {
                    // This works because atomicKeys was filled in step with compositeKeys. Both
                    // lists have one entry per distinct key.
                    groupKey = atomicKeys[n++];
                }
                else
                {
                    groupKey = groupingKey;
                }
                // If the key list is empty, this loop does not run. No group is created,
                // groupFeeds stays empty, and the method returns null.
                GroupInfo group = MapUtils.Get(groups, compositeKey);
                bool created = group == null;
                // Opens a grouping scope for this key, and the loop closes it again below. Watches
                // created while the action feed is built are recorded in scope.watches.
                WatchManager.GroupingScope scope = getWatchManager().startGroupingScope();
                getWatchManager().startCapturingGroupingWatches(scope);

                if (created)
                {
                    group = makeNewGroup((Item)node, compositeKey, groupKey);
                }
                else
                {
                    ((ManualGroupIterator)group.bodyContext.getCurrentGroupIterator()).appendToCurrentGroup((Item)node);
                }
                // An existing group also gets the new scope, but its watchList stays the list
                // captured when the group was created.
                group.scope = scope;
                if (isActionConsuming())
                {
                    if (created)
                    {
                        // If no feed has been constructed yet for the group, make it now.
                        // We're entering a grouping context when we process the start element event,
                        // and we make the implicit current-group() function available from now
                        // even though we've not yet added the first item to the group
                        ItemFeed inputFeed = new NoOpenOrCloseFeed(group.outputter, group.bodyContext);
                        Trigger newWatch = getInversion().getWatch(getWatchManager(), inputFeed, group.bodyContext);
                        Pattern pattern = newWatch.getSelection();
                        ItemFeed action = newWatch.getAction();
                        // An AnchorPattern selects the anchor itself, so the action feed receives
                        // events directly without a filter.
                        if (pattern is AnchorPattern)
                        {
                            group.feed = action;
                            group.feed.open(getTerminator());
                        }
                        else
                        {
                            FilteringFeed.Filter selectionFilter = new FilteringFeed.FilterLambda((item, position) => {
                                return pattern.matchesBeneathAnchor((NodeInfo)item, anchorNode,
                                    bodyContext)
                                    ? FilteringFeed.FilterResult.MATCHES : FilteringFeed.FilterResult.SKIP;
                            });
                            group.feed = new FilteringFeed(watchManager,
                                action, getContext(), selectionFilter);
                            group.feed.open(getTerminator());
                            // Patterns qualified by an ancestor are registered with the watch
                            // manager as well. NoCloseFeed keeps the group's feed from being
                            // closed by the pipeline; close() closes it explicitly.
                            if (pattern is AncestorQualifiedPattern)
                            {
                                getWatchManager().addWatch(newWatch, true);
                                group.feed = new NoCloseFeed(group.feed, getContext());
                            }
                        }
                    }
                    else if (group.watchList != null)
                    {
                        // IMPORTANT: this matters when the selection pattern contains !key(),
                        // which requires an anchor node.
                        foreach (Watch watch in group.watchList)
                        {
                            // Later parent nodes that join an existing group become the anchor for
                            // that group's watches.
                            watch.setAnchorNode((FleetingParentNode)node);
                        }
                    }
                    groupFeeds.Add(group.feed);
                }
                else if (created)
                {
                    // If we're not streaming it and it's the first arrival of a particular group, then we
                    // can just obtain the complete group from the group's variable, and evaluate the
                    // action instruction now.
                    Expression bodyExp = ((ForEachGroup)getExpression()).getActionExpression();
                    FeedToEventBuffer var = group.outputter;
                    // The group is evaluated eagerly into the group's event buffer. close()
                    // replays that buffer.
                    bodyExp.process(var, group.bodyContext);
                }
                if (created)
                {
                    // The watches are recorded only once, when the group is first created. They
                    // are used to re-anchor later members and are closed in close().
                    group.watchList = group.scope.watches;
                }
                getWatchManager().stopCapturingGroupingWatches(scope);
            }

            if (groupFeeds.Count != 0)
            {
                // With a single group there is no need to fork. With several, each event is
                // duplicated across every group's feed.
                if (groupFeeds.Count == 1)
                {
                    currentItemFeed = groupFeeds[0];
                    result = currentItemFeed.startSelectedParentNode((FleetingParentNode)node, locationId);
                }
                else
                {
                    currentItemFeed = new ForkingFeed(groupFeeds, getResultFeed(), getContext());
                    result = currentItemFeed.startSelectedParentNode((FleetingParentNode)node, locationId);

                }
            }
            return result;
        }

        /**
         * Set up a group the first time it is encountered
         *
         * @param node the node that starts the group
         * @param comparisonKey representation of grouping key for comparisons
         * @param key representation of grouping key for returning in current-grouping-key()
         * @return a GroupInfo object representing the group.
         */

        private GroupInfo makeNewGroup(Item node, CompositeAtomicKey comparisonKey, AtomicSequence key)
        {
            GroupInfo newGroup = new GroupInfo();
            // Output is buffered for each group and written out only in close(). This lets groups
            // whose members are interleaved in the input still produce contiguous output.
            newGroup.outputter = new FeedToEventBuffer(getNextOutputter(), this, getContext());
            newGroup.outputter.setPipelineConfiguration(getPipelineConfiguration());
            XPathContextMajor bodyContext = XPathContextMajor.newThreadContext((XPathContextMinor)getContext());
            // The group number is taken and then advanced, so numbers follow the order in which
            // groups first appear.
            ManualGroupIterator newBodyIterator = new ManualGroupIterator(node, groupSequence++);
            newBodyIterator.setCurrentGroupingKey(key);
            newBodyIterator.startNewCurrentGroup(node);
            bodyContext.setCurrentIterator(newBodyIterator);
            bodyContext.setCurrentGroupIterator(newBodyIterator);
            newGroup.bodyContext = bodyContext;
            // The group is registered in both the map and the ordered list before it is returned.
            // Callers rely on the next lookup with an equal key finding it.
            MapUtils.Put(groups, comparisonKey, newGroup);
            groupList.Add(newGroup);
            return newGroup;
        }

        //@Override
        public override void append(Item node)
        {
            // If the node arrives atomized, it can't be a group context item,
            // but it can still be a member of a group. So there's no point trying to
            // obtain a pattern match.
            IList<AtomicMatchKey> comparisonKey = new List<AtomicMatchKey>();
            // Items appended here are not parent nodes, so no anchor is set and no watches are
            // re-anchored.
            AtomicArray groupingKey = getGroupingKey(node, comparisonKey);
            IList<CompositeAtomicKey> compositeKeys;
            IList<AtomicValue> atomicKeys = null;
            if (this.compositeKeys)
            {
                compositeKeys = new List<CompositeAtomicKey>(1);
                compositeKeys.Add(new CompositeAtomicKey(comparisonKey));
            }
            else
            {
                compositeKeys = new List<CompositeAtomicKey>(comparisonKey.Count);
                atomicKeys = new List<AtomicValue>();
                // avoid making duplicate entries
                ISet<AtomicMatchKey> seen = new HashSet<AtomicMatchKey>();
                int m = 0;
                foreach (var amk in comparisonKey)
                {
                    if (seen.Add(amk))
                    {
                        IList<AtomicMatchKey> amkList = new List<AtomicMatchKey>(1);
                        amkList.Add(amk);
                        compositeKeys.Add(new CompositeAtomicKey(amkList));
                        atomicKeys.Add((AtomicValue)groupingKey.itemAt(m));
                    }
                    m++;
                }
            }
            int i = 0;
            foreach (CompositeAtomicKey compositeKey in compositeKeys)
            {
                AtomicSequence groupKey;
                if (!this.compositeKeys)
                {
                    groupKey = atomicKeys[i++];
                }
                else
                {
                    groupKey = groupingKey;
                }
                GroupInfo group = MapUtils.Get(groups, compositeKey);
                bool created = group == null;
                if (created)
                {
                    // This is the first time we've encountered this grouping key
                    group = makeNewGroup((Item)node, compositeKey, groupKey);
                    // Streamed output is buffered until we encounter the end of the group
                }

                if (isActionConsuming())
                {
                    if (created)
                    {
                        // If no feed has been constructed yet for the group, make it now
                        // We're entering a grouping context when we process the start element event,
                        // and we make the implicit current-group() function available from now
                        // even though we've not yet added the first item to the group
                        ItemFeed inputFeed = new NoOpenOrCloseFeed(getResultFeed(), getBodyContext());
                        Trigger newWatch = getInversion().getWatch(getWatchManager(), inputFeed, group.bodyContext);
                        group.feed = newWatch.getAction();
                        group.feed.open(getTerminator());
                    }
                    // Every item, including the one that created the group, goes to the group's
                    // feed.
                    group.feed.append((Item)node);
                }
                else if (created)
                {
                    // If we're not streaming it and it's the first arrival of a particular group, then we
                    // can just obtain the complete group from the group's variable, and evaluate the
                    // action instruction now.
                    SequenceTool.supply(((ForEachGroup)getExpression()).getActionExpression().iterate(group.bodyContext), (item) =>
                    {
                        getResultFeed().append(item);
                    });
                }
            }
        }

        // we monitor endSelectedParentNode events because these either signal the end of a group,
        // or the end of a region where grouping entities don't start/end. However, we can't
        // release the group until we've seen the endSelectedParentNode event for the matching
        // startSelectedParentNode event that started the group.

        //@Override
        public override void endSelectedParentNode(Location locationId)
        {
            // Only a consuming action opens a feed for each item. In other modes currentItemFeed
            // stays null and there is nothing to end.
            if (isActionConsuming() && currentItemFeed != null)
            {
                currentItemFeed.endSelectedParentNode(locationId);
                // set the currentItemFeed to null so that nested elements after the
                // end of the group are not sent down the pipeline
                currentItemFeed = null;
            }
        }

        //@Override
        public override void close()
        {
            // Watches are closed first, then the feeds, and only then is the buffered output
            // replayed. A feed's final output must reach the buffer before the buffer is written
            // out.
            foreach (GroupInfo gf in groupList)
            {
                if (gf.watchList != null)
                {
                    foreach (Watch jw in gf.watchList)
                    {
                        jw.close();
                    }
                }
                if (gf.feed != null)
                {
                    gf.feed.close();
                }
                // Write out the recorded events saved in the Outputter
                gf.outputter.replay(getNextOutputter());
            }
            // The base class is closed last, after every group has written its output.
            base.close();
        }

        /// <summary>
        /// Forking feed that distributes events to several underlying feeds.
        /// </summary>
        private class ForkingFeed : ItemFeed
        {
            private readonly IList<ItemFeed> prongs;

            public ForkingFeed(IList<ItemFeed> prongs, ItemFeed result,
                XPathContext context)
              : base(result, context)
            {
                this.prongs = prongs;
            }

            //@Override
            public override void close()
            {
                foreach (var prong in prongs)
                {
                    prong.close();
                }
            }

            //@Override
            public override Saxon.Hej.@event.PipelineConfiguration getPipelineConfiguration()
            {
                // This feed has no pipeline configuration of its own; only its prongs do.
                return null;
            }

            //@Override
            public override void open(Terminator terminator)
            {
                foreach (var prong in prongs)
                {
                    prong.open(terminator);
                }
            }

            //@Override
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                Receiver outputter = null;
                foreach (var prong in prongs)
                {
                    Receiver out1 = prong.startSelectedParentNode(node, locationId);
                    if (out1 != null)
                    {
                        // When several prongs return receivers, they are chained with TeeOutputter
                        // so that each event reaches all of them. If every prong returns null, the
                        // result is null.
                        outputter = outputter == null
                            ? out1
                            : new TeeOutputter(outputter, out1);
                    }
                }
                return outputter;
            }

            //@Override
            public override void endSelectedParentNode(Location locationId)
            {
                foreach (var prong in prongs)
                {
                    prong.endSelectedParentNode(locationId);
                }
            }

            //@Override
            public override void append(Item item)
            {
                foreach (var prong in prongs)
                {
                    prong.append(item);
                }
            }
        }

    }
}
