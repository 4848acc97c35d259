/*
 * Streams xsl:fork by letting each branch read the same input while it passes, buffering each
 * branch's output separately and writing the buffers out in branch order on close. The analysis
 * allows at most one branch that is not grounded and not motionless. The watch maker inverts
 * consuming branches once and caches them in actionInversions, indexed in operand order. ForkFeed
 * relies on that same order when it registers their watches.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.@event;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using System.Collections.Generic;


namespace Saxon.Eej.ee.stream.adjunct;

public class ForkAdjunct : StreamingAdjunct
{

    /// <summary>
    /// One entry per branch, null where the branch is not consuming. Built on the first
    /// getWatchMaker call and reused afterwards, including the forGrouping mode of that first call.
    /// </summary>
    private Inversion?[] actionInversions;

    /** Compute the streamability of the expression.
     *
     * @param contextInfo information about the Streamability of the context item
     * @param reasons      if non-null, used to return reasons why the expression is streamable or non-streamable
     * @return a PostureAndSweep value indicating the expressions's level of streamability.
     */
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
        Fork fork = (Fork)getExpression();
        // An empty fork reads nothing from the stream, so it is grounded and motionless.
        if (fork.getSize() == 0)
        {
            // we should probably never see this case - it's the optimized version of "<fork/>"
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }

        // Keeps the PostureAndSweep of the single branch that is neither grounded nor motionless.
        // That value becomes the fork's own result.
        PostureAndSweep firstHit = null;
        foreach (Operand o in fork.operands())
        {
            PostureAndSweep operandPs = Streamability.getStreamability(o.getChildExpression(), contextInfo, reasons);
            if (operandPs.getPosture() == (Posture.ROAMING) || operandPs.getSweep() == (Sweep.FREE_RANGING))
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // A grounded branch with a consuming sweep does not count here; only branches with a
            // non-grounded posture and non-motionless sweep do.
            if (operandPs.getPosture() != (Posture.GROUNDED) && operandPs.getSweep() != (Sweep.MOTIONLESS))
            {
                if (firstHit != null)
                {
                    if (reasons != null)
                    {
                        reasons.Add("At most one branch of the xsl:fork may return streamed nodes");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }

                firstHit = operandPs;
            }
            else if (operandPs.getPosture() != (Posture.GROUNDED))
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }

        if (firstHit != null)
        {
            return firstHit;
        }

        // When all branches are grounded, for example several grounded but consuming branches, the
        // fork is grounded with a consuming sweep.
        return new PostureAndSweep(Posture.GROUNDED, Sweep.CONSUMING);
    }


    public override WatchMaker getWatchMaker(bool forGrouping)
    {
        Fork fork = (Fork)getExpression();
        // The loop fills index i in operand order, which matches the count index that
        // ForkFeed.open uses to look up each branch's inversion.
        if (actionInversions == null)
        {
            actionInversions = new Inversion[fork.getSize()];
            int i = 0;
            foreach (Operand o in fork.operands())
            {
                if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING)
                {
                    actionInversions[i] = Inversion.invertExpression(o.getChildExpression(),
                        forGrouping);
                }
                else
                {
                    actionInversions[i] = null;
                }
                i++;
            }
        }
        // An AnchorPattern trigger starts the ForkFeed, which then registers the branch watches
        // itself.
        return (watchManager, output, context) =>
            new Trigger(AnchorPattern.getInstance(), new ForkFeed(getExpression(), actionInversions, output, context, watchManager), context);

    }


    /**
     * An ItemFeed class that evaluates each branch of an xsl:fork into its own buffer,
     * and replays the buffers in order to the output when the stream closes
     */

    private class ForkFeed : ItemFeed
    {

        private WatchManager watchManager;
        private FeedToEventBuffer[] writers;
        /// <summary>
        /// Shares the adjunct's cached array, so entries for non-consuming branches are null and
        /// are never read.
        /// </summary>
        private Inversion[]         actionInversions;

        public ForkFeed(Expression exp, Inversion?[] actionInversions, ItemFeed result
            , XPathContext context, WatchManager watchManager)
            : base(exp, result, context)
        {
            this.actionInversions = actionInversions;
            this.watchManager = watchManager;
        }

        public override void open(Terminator terminator)
        {
            base.open(terminator);
            Fork forkInstr = (Fork)getExpression();
            // One buffer per branch, filled in parallel as the stream is read and replayed in
            // branch order on close.
            writers = new FeedToEventBuffer[forkInstr.getSize()];
            int count = 0;
            foreach (Operand o in forkInstr.operands())
            {
                FeedToEventBuffer feeder = new FeedToEventBuffer(getNextOutputter(), this, getContext());
                feeder.setPipelineConfiguration(getPipelineConfiguration());
                writers[count] = feeder;


                // A consuming branch is driven by its inverted watch, with results decomposed into
                // the buffer and wrapped in CopyOfFeed when the branch is not grounded. Any other
                // branch is evaluated at once, straight into its buffer.
                if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING)
                {
                    ItemFeed output1 = new DecomposingFeed(feeder, getContext());

                    if (Streamability.getPosture(o.getChildExpression()) != Posture.GROUNDED)
                    {
                        output1 = new CopyOfFeed(watchManager, output1, getContext());
                    }
                    watchManager.addWatch(actionInversions[count].getWatch(watchManager, output1, getContext()), true);
                }
                else
                {
                    // If there's nothing to consume when processing the fork branch
                    o.getChildExpression().process(feeder, getContext());
                }

                count++;
            }
        }


        public override Receiver? startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // Returning null means no events under the selected node are forwarded here; the
            // branch watches receive the streamed content instead.
            return null;
        }

        public override void append(Item item)
        {
            // Items are not delivered directly to this feed, so any call is rejected.
            throw new UnsupportedOperationException();
        }

        public override void endSelectedParentNode(Location locationId)
        {
        }

        public override void close()
        {
            // After a failure nothing is replayed and the output is not closed, but the buffers
            // are released in both cases.
            if (!hasFailed())
            {
                Outputter output = getNextOutputter();
                foreach (FeedToEventBuffer es in writers)
                {

                    es.replay(output);
                }

                output.close();
            }

            writers = null;

        }

    }

}
