/*
 * Chooses how xsl:for-each-group is evaluated when its population may be streamed: it decides
 * streamability per grouping algorithm, builds watches whose actions partition or distribute the
 * selected items, and supplies feeds for grounded populations. Watch makers and feeds pick
 * ForEachGroupParallelAction for group-by and ForEachGroupPartitionAction otherwise, each
 * optionally given the inverted action. For a grounded population, group-by buffers every item and
 * groups on close, while the partitioning algorithms ask a boundary tester item by item and run
 * the action as each group completes. The boundary tester and the partitioning feed share the
 * ManualIterator placed in the feed's context.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Configuration = Saxon.Hej.Configuration;


namespace Saxon.Eej.ee.stream.adjunct;

public class ForEachGroupAdjunct : ForEachAdjunct
{

    /// <summary>
    /// Applies the streaming rules for xsl:for-each-group in a fixed order: grounded select, then
    /// the key rule for the grouping algorithm, then sorting, then the crawling-select check. The
    /// first rule that fails returns ROAMING_AND_FREE_RANGING, with a reason when reasons is
    /// non-null.
    /// </summary>
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
        ForEachGroup instruction = (ForEachGroup)getExpression();
        Expression select = instruction.getSelectExpression();
        Expression action = instruction.getActionExpression();
        Expression key = instruction.getGroupingKey();
        int groupingMethod = instruction.getAlgorithm();

        PostureAndSweep operandPas = Streamability.getStreamability(select, contextInfo, reasons);
        // A grounded population needs no grouping-specific rules, so the general ForEachAdjunct
        // analysis is used instead.
        if (operandPas.getPosture() == (Posture.GROUNDED))
        {
            // No need to streamline a grounded xsl:for-each-group select="(//q, //json:json, //p)"
            return base.computeStreamability(contextInfo, reasons);
        }

        // The key and the action are analysed with the selected items as context item, carrying
        // the select's posture.
        ContextItemStaticInfoEE newInfo = new ContextItemStaticInfoEE(select.getItemType(), false,
            operandPas.getPosture());

        // group-by can be streamed only inside xsl:fork, and only if its key is motionless.
        // Outside a fork it is rejected whatever the key is.
        if (groupingMethod == ForEachGroup.GROUP_BY)
        {
            if (instruction.isInFork())
            {
                PostureAndSweep keyPas = Streamability.getStreamability(key, newInfo, null);
                if (keyPas.getSweep() != Sweep.MOTIONLESS)
                {
                    if (reasons != null)
                    {
                        reasons.Add("The xsl:for-each-group/@group-by expression is not motionless");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            else
            {
                if (reasons != null)
                {
                    reasons.Add("The xsl:for-each-group instruction has an @group-by attribute and is not within xsl:fork");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }

        else if (groupingMethod == ForEachGroup.GROUP_ADJACENT)
        {
            // group-adjacent keys are evaluated once per item as it passes, so they must not
            // consume the streamed node.
            PostureAndSweep keyPas = Streamability.getStreamability(key, newInfo, null);
            if (keyPas.getSweep() != Sweep.MOTIONLESS)
            {
                if (reasons != null)
                {
                    reasons.Add("The xsl:for-each-group/@group-adjacent expression is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }
        else if (groupingMethod == ForEachGroup.GROUP_STARTING || groupingMethod == ForEachGroup.GROUP_ENDING)
        {
            // For group-starting-with and group-ending-with the key operand is a pattern, so its
            // own motionless test is used instead of a sweep.
            if (!((Pattern)key).isMotionless())
            {
                if (reasons != null)
                {
                    string attName = groupingMethod == ForEachGroup.GROUP_STARTING ? "starting-with" : "ending-with";
                    reasons.Add("The xsl:for-each-group/@group-" + attName + " pattern is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }
        else
        {
            // group-by, group-adjacent are supported
            if (reasons != null)
            {
                reasons.Add("Streaming is not implemented for xsl:for-each-group/@split-when");
            }
            // This branch covers every algorithm value not matched above.
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        // Both xsl:sort children and a sorted select expression are rejected, because groups would
        // have to be reordered after the stream has passed.
        if (instruction.getSortKeyDefinitions() != null || select is SortExpression)
        {
            if (reasons != null)
            {
                reasons.Add("Groups cannot be sorted when streaming");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        // The returned value is discarded. The check below and the final result read the action's
        // posture and sweep through Streamability.getPosture and getSweep instead.
        Streamability.getStreamability(action, newInfo, reasons);
        // A crawling select can deliver nested nodes, and a consuming body on overlapping nodes
        // cannot be streamed.
        if (Streamability.getPosture(select) == Posture.CRAWLING && Streamability.getSweep(action) == Sweep.CONSUMING)
        {
            if (reasons != null)
            {
                reasons.Add("The xsl:for-each-group/@select expression has crawling posture (that is, it can select overlapping nodes)");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        // it is independent of the select so get the posture from there
        return new PostureAndSweep(Streamability.getPosture(action),
            Streamability.wider(Streamability.getSweep(select), Streamability.getSweep(action)));
    }

    /// <summary>
    /// Builds the watch maker for the grouping instruction. Grounded selects need no watch, and the
    /// action differs between group-by and the partitioning algorithms.
    /// </summary>
    public override WatchMaker? getWatchMaker(bool forGrouping)
    {
        Configuration config = getConfiguration();
        Expression select = ((ForEachGroup)getExpression()).getSelectExpression();
        if (Streamability.getPosture(select) == Posture.GROUNDED)
        {
            // this happens when streaming is used only for the sake of Xinclude, and the select expression
            // is something like document('products.xml'). In this case no further watches are required, because
            // the nodes live forever.
            return null;
        }
        // The selection pattern, the select's adjunct and the inversion are computed once here,
        // when the watch maker is created, and are shared by every watch it later creates. Each
        // call of the lambda builds a fresh action object.
        Pattern? selection = StreamingPatternMaker.makeStreamingPattern(select, config, null);
        StreamingAdjunct sa = StreamingAdjunct.makeStreamingAdjunct(config, select)!;
        // forGrouping is true, so the cached inversion inherited from ForEachAdjunct is built in
        // grouping mode if this is the first request.
        Inversion actionInversion = getActionInversion(true);
        // group-by uses an action that can add an item to several groups. A pattern-based Trigger
        // is used when the select converts to a pattern; otherwise the select's adjunct is cast to
        // TransmissionAdjunct to build a transmission flow.
        if (((ForEachGroup)getExpression()).getAlgorithm() == ForEachGroup.GROUP_BY)
        {
            return (watchManager, output, context) =>
            {
                // we don't need the next stage of the action for tracking the watch, because we use a Grouper to receive the items in this group
                // and we invert the parts of the actions that indirectly feed the action expression of the fegroup.
                ForEachGroupParallelAction fepa = new ForEachGroupParallelAction(watchManager, (ForEachGroup)getExpression(), output, context);
                if (actionInversion != null)
                {
                    fepa.setInversion(actionInversion);
                }
                if (selection != null)
                {
                    return new Trigger(selection, fepa, context);
                }

                return ((TransmissionAdjunct)sa).makeTransmissionFlow(watchManager, select, fepa, context);
            };
        }
        else
        {
            // grouping methods 1, 2, 3 are "partitioned"
            return (watchManager, output, context) =>
            {
                // The partitioning algorithms form contiguous groups, and they use the same
                // Trigger-or-transmission choice as group-by.
                ForEachGroupPartitionAction fepa = new ForEachGroupPartitionAction(watchManager, (ForEachGroup)getExpression(), output, context);
                if (actionInversion != null)
                {
                    fepa.setInversion(actionInversion);
                }
                if (selection != null)
                {
                    return new Trigger(selection, fepa, context);
                    
                }
                return ((TransmissionAdjunct)sa).makeTransmissionFlow(watchManager, select, fepa, context);
            };
        }
    }

    /// <summary>
    /// Supplies a feed when the grouping instruction receives items pushed from upstream. Grounded
    /// populations use the local buffering feeds; any other population goes to a partitioning
    /// action, whatever the algorithm.
    /// </summary>
    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
        ForEachGroup instruction = (ForEachGroup)getExpression();
        if (Streamability.getPosture(instruction.getSelectExpression()) == Posture.GROUNDED)
        {
            // group-by can put an item into several groups, so the whole population is kept until
            // close.
            if (instruction.getAlgorithm() == ForEachGroup.GROUP_BY)
            {
                return new GroupedGroundedDistributedFeed(instruction, output, context);
            }
            // The boundary tester is built over this minor context, and GroupedGroundedFeed.append
            // moves this ManualIterator to each new item. That is how the tester sees the current
            // item and its position.
            XPathContext c2 = context.newMinorContext();
            var i2 = new ManualIterator();
            c2.setCurrentIterator(i2);
            return new GroupedGroundedFeed(instruction, output, c2);
        }
        Inversion actionInversion = getActionInversion(true);
        ForEachGroupPartitionAction fepa = new ForEachGroupPartitionAction(watchManager, (ForEachGroup)getExpression(), output, context);
        if (actionInversion != null)
        {
            fepa.setInversion(actionInversion);
        }
        return fepa;
    }

    /// <summary>
    /// Maps a partitioning algorithm to its boundary tester. group-by has no tester, so callers
    /// must handle it separately, as makeItemFeed does.
    /// </summary>
    public static GroupBoundaryTester makeBoundaryTester(ForEachGroup instruction, XPathContext populationContext)
    {
        int op = instruction.getAlgorithm();
        if (op == ForEachGroup.GROUP_ADJACENT)
        {
            return new GroupAdjacentTester(instruction, populationContext);

        }
        if (op == ForEachGroup.GROUP_STARTING)
        {
            return new GroupStartingTester(instruction, populationContext);
        }
        if (op == ForEachGroup.GROUP_ENDING)
        {
            return new GroupEndingTester(instruction, populationContext);
        }
        // Reached for group-by or any other algorithm not listed above.
        throw new AssertionError("Unsupported grouping algorithm for partitioned streaming");
    }

    /// <summary>
    /// Groups a grounded population by one of the partitioning algorithms, running the action for
    /// each group as soon as the tester reports a boundary rather than waiting for close.
    /// </summary>
    private class GroupedGroundedFeed : ItemFeed
    {

        /// <summary>
        /// Incremented at every reported boundary and used as the position of the group in the
        /// focus when its action runs.
        /// </summary>
        private int groupCounter;
        private readonly GroupBoundaryTester boundaryTester;
        /// <summary>
        /// Set only for group-adjacent, from the tester at the item that starts a new group, so it
        /// describes the group that the item begins.
        /// </summary>
        private AtomicSequence currentGroupingKey;
        private readonly IList<Item> currentGroup = new List<Item>();

        public GroupedGroundedFeed(ForEachGroup instruction, ItemFeed result, XPathContext context
        ) : base(instruction, result, context)
        {

            this.boundaryTester = makeBoundaryTester(instruction, context);

        }

        /// <summary>
        /// Append an item to the current group. Items are to be indirectly grouped by the current boundary
        /// condition (group-by, group-starting-with, group-ending-with, group-adjacent).
        /// </summary>
        public override void append(Item item)
        {

            // This is the ManualIterator installed by makeItemFeed. It must be updated before
            // notifyItem, because the tester reads the current item and position through this
            // context.
            ManualIterator populationIterator = (ManualIterator)getContext().getCurrentIterator();
            populationIterator.setContextItem(item);
            populationIterator.incrementPosition();
            // A true result means the items collected so far form a finished group: they are
            // processed and cleared before the current item is added, so the item opens the next
            // group.
            if (boundaryTester.notifyItem())
            {

                // End of group detected; process the grouping
                processCompletedGroup();

                currentGroup.Clear();
                groupCounter++;
                if (boundaryTester is GroupAdjacentTester)
                {
                    // For group-adjacent, record the group key
                    currentGroupingKey = ((GroupAdjacentTester)boundaryTester).getCurrentGroupingKey();
                }
            }
            // Added after any flush, so with group-adjacent items a, a, b, the item b triggers
            // processing of [a, a] and then starts the group [b].
            currentGroup.Add(item);
        }

        /**
     * Customized close() action, in the event of the ForEachGroup terminating prematurely.
     *
     * @throws XPathException if downstream pipeline fails
     */

        public override void close()
        {
            // The last group never meets a following boundary, so it is flushed here before the
            // base close.
            processCompletedGroup();
            base.close();
        }

        private void processCompletedGroup()
        {
            // An empty buffer produces no group, for example when close follows no items at all.
            if (currentGroup.Count != 0)
            {
                XPathContextMajor c = getContext().newContext();
                // The focus for the action is the group's first item, at position groupCounter.
                var fi = new ManualIterator(currentGroup[0], groupCounter);
                c.setCurrentIterator(fi);
                // current-group() returns the buffered items, and current-grouping-key() returns
                // the recorded key, which stays unset except for group-adjacent.
                ManualGroupIterator gi3 = new ManualGroupIterator(currentGroup[0], 1);
                gi3.setCurrentGroup(SequenceExtent.makeSequenceExtent(currentGroup));
                gi3.setCurrentGroupingKey(currentGroupingKey);

                c.setCurrentGroupIterator(gi3);

                ((ForEachGroup)getExpression()).getActionExpression().process(getNextOutputter(), c);
            }
        }
    }

    /// <summary>
    /// Handles group-by over a grounded population: items are only collected by append, and all
    /// grouping and action evaluation happens in close.
    /// </summary>
    private class GroupedGroundedDistributedFeed : ItemFeed
    {
        private readonly IList<Item> population = new List<Item>();

        public GroupedGroundedDistributedFeed(
            ForEachGroup instruction, ItemFeed result, XPathContext context
        ) : base(instruction, result, context)
        {
        }

        public override void append(Item item)
        {
            population.Add(item);
        }

        public override void close()
        {
            ForEachGroup instruction = (ForEachGroup)getExpression();
            // The buffered items are wrapped as a literal so the instruction's own group iterator
            // can pull them as if they came from its select expression.
            var pop = Literal.makeLiteral(SequenceExtent.makeSequenceExtent(population), instruction);
            GroupIterator gi = instruction.getGroupIterator(new PullEvaluator(_ => pop.iterate()), getContext());
            XPathContextMajor c = getContext().newContext();

            // trackFocus makes each group the context item as the loop advances, and the same
            // iterator supplies current-group().
            FocusIterator fi = c.trackFocus(gi);
            c.setCurrentGroupIterator(gi);
            c.setCurrentTemplateRule(null);
            PushEvaluator pe = instruction.getActionExpression().makeElaborator().elaborateForPush();
            Outputter output = getNextOutputter();
            // The action's push evaluator is run once per group, and dispatchTailCall completes
            // any tail call it returns.
            while (fi.next() != null)
            {
                Expression.dispatchTailCall(pe.Invoke(output, c));
            }
            base.close();
        }
    }
}
