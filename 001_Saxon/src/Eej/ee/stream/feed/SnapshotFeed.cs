using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Ejava.util;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed {

    /// <summary>
    /// Feed for processing nodes, making a (deep) copy of each node selected by the trigger, or its value
    /// if it is an atomic value
    /// </summary>
    public class SnapshotFeed : AbsorptionFeed {

        /// <summary>
        /// Notified of node events so that accumulator values can be copied along with each
        /// snapshot; only read when copyAccumulators is true.
        /// </summary>
        private readonly WatchManager watchManager;
        private bool copyAccumulators;

        /**
         * Get a Watch that can be used for monitoring a given XPath expression
         *
         * @param result        where the snapshots are to be sent
         * @param selection     the pattern to select the node to snap (null if this feed is not to select its own nodes)
         * @param wm            the WatchManager to be notified of node events in the subtree
         * @param context       the dynamic XPath evaluation context
         * @return a suitable Watch
         */

        public static Trigger getWatch(ItemFeed result, Pattern selection, WatchManager wm, XPathContext context) {
            SnapshotFeed sf = new SnapshotFeed(wm, result, context);
            // A snapshot made through this watch copies only the node tree; the constructor
            // default of true is overridden here so no AccumulatorCopier is inserted.
            sf.copyAccumulators = false;
            Trigger w = new Trigger(selection, sf, context);
            w.setPipelineConfiguration(wm.getPipelineConfiguration());
            return w;
        }

        /**
         * Create the feed
         *
         * @param watchManager manages all the watches on this document
         * @param result the downstream ItemFeed that receives the snapshots
         * @param context dynamic evaluation context
         */

        public SnapshotFeed(WatchManager watchManager, ItemFeed result, XPathContext context) :
            base(result, context) {
            // Accumulator copying is on by default for feeds built directly rather than through
            // getWatch.
            this.watchManager = watchManager;
            copyAccumulators = true;
        }

        /**
         * Make a PendingItem to handle the next node that is selected by this feed
         *
         * @param sequenceNr the ordinal value of the item, counting 0, 1, 2, ...
         * @param node       the node being selected
         * @return a newly created PendingItem
         */

        protected internal override PendingItem makePendingItem(int sequenceNr, FleetingParentNode node) {
            return new PendingSnapshotAction(this, sequenceNr, node);
        }

        /**
         * Method to take action with a grounded value that is obtained when a selected node's subtree
         * has been completely read. This is not an abstract method: the default implementation does
         * nothing. It can be over-ridden in concrete subclasses.
         * @param item the value obtained from the buffer
         * @return the result of post-processing the item, which might be a Sequence when streaming an
         *         xsl:iterate body, or null in the case of non-streaming actions
         */

        protected internal override Sequence processGroundedItem(Item item) {
            // A grounded item still needs the snapshot treatment, so it is copied with its
            // ancestors rather than passed through unchanged.
            return SnapshotFn.snapshotSingle(item);
        }

        private class PendingSnapshotAction : PendingItem {
            public int sequence;
            public BuilderMonitor monitor;
            public IList<NodeInfo> ancestorList;
            private readonly SnapshotFeed feed;


            public PendingSnapshotAction(SnapshotFeed feed, int sequence, FleetingParentNode node) : base(sequence) {
                this.feed = feed;
                this.sequence = sequence;
                // The ancestor list is captured at selection time, because the streamed node's
                // ancestors cannot be revisited once the stream has moved on.
                this.ancestorList = SnapshotFn.makeAncestorList(node);

                // Ancestors must be opened in the builder before the selected node's events
                // arrive, so that the snapshot is built with its ancestor chain around it.
                this.monitor = SnapshotFn.openAncestors(node, ancestorList, feed.getContext());

                // Marks the next node written so that deliver() can return the selected node
                // itself rather than the outermost copied ancestor.
                monitor.markNextNode(node.getNodeKind());
            }

            public override Receiver getGatherer() {
                // The cast assumes the monitor built by openAncestors writes to a TinyBuilder; any
                // other receiver type would throw here.
                TinyBuilder next = (TinyBuilder)monitor.getNextReceiver();
                if (feed.copyAccumulators) {
                    return new CopyOfFeed.AccumulatorCopier(feed.watchManager, monitor, next);
                } else {
                    return monitor;
                }
            }

            /*@Nullable*/
            public override Sequence deliver() {
                // The ancestors opened in the constructor are closed first, so the tree is
                // complete before the marked node is returned.
                SnapshotFn.closeAncestors(ancestorList, monitor);
                return monitor.getMarkedNode();
            }

            public override void rollback() {
                // no action
            }
        }


    }
}
