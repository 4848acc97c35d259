using System;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;

using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.str;
using Saxon.Hej.@event;
using Orphan = Saxon.Hej.tree.util.Orphan;
using Saxon.Hej.tree;
using static Saxon.Hej.om.NamespaceUri;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.feed {
    /**
     * StringValueFeed computes the string value of all the nodes selected by the trigger, or the
     * simple string value of items that are not nodes, and passes these values to a downstream output
     * destination.
     */

    public class StringValueFeed : AbsorptionFeed {
        public StringValueFeed(ItemFeed result, XPathContext context) :
            base(result, context) {
        }

        /**
         * Make a PendingItem to handle the next node that is selected by this feed
         *
         * @param sequenceNr the ordinal value of the item, counting 0, 1, 2, ...
         * @param node       the node being selected
         * @return a newly created PendingItem
         */

        protected internal override PendingItem makePendingItem(int sequenceNr, FleetingParentNode node) {
            // The sequence number is the count of values already waiting for output, not the
            // sequenceNr passed in by the caller.
            return new PendingStringValue(valuesReadyToBeOutput.Count, node);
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
            // A grounded item takes its string value directly, since no subtree events need to be
            // gathered.
            return new StringValue(item.getUnicodeStringValue());
        }


        /**
         * Close this ItemFeed, indicating that no more items will be sent by the producer
         */

        public override void close() {
            // we don't need another pipeline stage to process the string values
            if (!hasFailed()) {
                // The downstream outputter is closed directly, and only when no failure has been
                // recorded; after a failure it is left open.
                getNextOutputter().close();
            }
        }

        private class PendingStringValue : PendingItem {
            public UnicodeBuilder buffer;
            public FleetingParentNode node;

            public PendingStringValue(int sequence, FleetingParentNode node) : base(sequence) {
                buffer = new UnicodeBuilder();
                this.node = node;
            }

            public override Receiver getGatherer() {
                return new StringValueGatherer(buffer);
            }

            public override Sequence deliver() {
                return new StringValue(buffer.toUnicodeString());
            }

            public override void rollback() {
                // Discards any partial text so that a restarted gathering does not append to stale
                // content.
                buffer.clear();
            }
        }



    }
}
