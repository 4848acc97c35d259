using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.feed;


public abstract class AbsorptionFeed : GroundedItemFeed {
    // An AbsorptionFeed is associated with an expression that can be evaluated
    // in streaming mode, but whose result can't be output immediately because
    // subsequent expressions in the sequence may also append events for the same
    // temporary tree.
    //
    // The AbsorptionFeed is therefore responsible for chopping up the
    // events produced by the contained expression to create
    // independent sequences, one for each event on the Outputter. For each such
    // sequence there is a single PendingItem, into which the events are delivered.
    // For a temporary tree, a single PendingItem handles all the events, but in the case of 
    // a region, the PendingItem handles events selected from one or more regions (if the region
    // is defined by a for-each-group, there will be a sequence object for each group).
    //
    // It is possible for PendingItem objects to be nested
    // within a single Region, so we need to keep track of which regions have completed)

    // A stack holding the values that are currently being constructed
    private readonly Stack<PendingItem> valuesUnderConstructionStack = new Stack<PendingItem>();

    // A list of output sequences. There is one entry in the list for each PendingItem
    // that the feed has ever allocated. Some of these sequences
    // will be incomplete and the list is likely to be sparse, but we use a List to enable
    // the sequence to be appended to.
    internal IList<Sequence> valuesReadyToBeOutput = new List<Sequence>(5);

    /**
     * Create the AbsorptionFeed
     * @param result the receiving Outputter
     * @param context the XPath evaluation context
     */

    public AbsorptionFeed(ItemFeed result, XPathContext context) : base(result, context)
    {
    }

    

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        
        // The new item's sequence number is the current list length, so it indexes the placeholder
        // added just below.
        PendingItem pi = makePendingItem(valuesReadyToBeOutput.Count, node);
        valuesUnderConstructionStack.Push(pi);
        //valuesReadyToBeOutput is a placeholder to be updated by the event response when the pending tree is finished with
        valuesReadyToBeOutput.Add(StringValue.EMPTY_STRING);
        return pi.getGatherer();
    }

    
    public override void endSelectedParentNode(Location locationId) {
        // After a failure the stack is not popped, so a failed feed must not expect balanced start
        // and end calls.
        if (!hasFailed()) {
            PendingItem pi = valuesUnderConstructionStack.Pop();
            int n = pi.getSequenceNr();
            Sequence val = pi.deliver();
            //we update the placeholder with the actual value
            valuesReadyToBeOutput[n] = val;
            
            // Output is held back until the outermost pending item finishes; only then is every
            // buffered sequence flushed in the order it was allocated or appended.
            if (valuesUnderConstructionStack.Count == 0) {
                Outputter result = getNextOutputter();
                foreach (Sequence r in valuesReadyToBeOutput) {
                    processItems(r.iterate(), result);
                }
                // Clearing resets numbering so the next outermost pending item starts again at
                // index zero.
                valuesReadyToBeOutput.Clear();
            }
        }
    }

    /**
     * Process one item appended to the sequence.
     */
    public override void append(Item item) {
        if (!hasFailed()) {
            Sequence processed = processGroundedItem(item);
            // processGroundedItem can itself mark the feed as failed; nothing is buffered or
            // output in that case.
            if (hasFailed()) {
                return;
            }
            // With nothing under construction there is no ordering to preserve, so the result goes
            // straight downstream instead of being buffered.
            if (valuesUnderConstructionStack.Count == 0) {
                if (processed is Item i) {
                    getNextOutputter().append(i);
                } else {
                    processItems(processed.iterate(), getNextOutputter());
                }
                return;
            }

            // Inside a pending item, the grounded result is queued after the placeholders so that
            // document order is kept when the outermost item completes.
            valuesReadyToBeOutput.Add(processed);
        }
    }

    public override void setHasFailed() {
        // Only the innermost pending item is rolled back; outer ones stay on the stack.
        if (valuesUnderConstructionStack.Count != 0) {
            valuesUnderConstructionStack.Peek().rollback();
        }
        base.setHasFailed();
    }

    /**
     * Method to be supplied by subclasses to create a new PendingItem, which deals with
     * constructing and keeping track of nodes selected by <code>xsl:for-each-group</code>
     * or <code>xsl:iterate</code>.
     * @param sequenceNr integer key identifying the Outputter allocated to deal with this value
     */
    protected internal abstract PendingItem makePendingItem(int sequenceNr, FleetingParentNode node);


    /**
     * Method to be supplied by subclasses to deal with an item grounded in a subordinate Receiver. This abstract
     * method deals with the logic at the time an item is appended to an absorbing feed, regardless of
     * the type of the item. The processGroundedItem() method determines
     * what happens when an item (corresponding to a region) is offered and we are not currently constructing
     * a value; for example if the feed supports <code>xsl:for-each-group</code> then the item corresponds
     * to an item selected in the grouping condition, and it will be used to trigger the evaluation of the
     * <code>xsl:for-each-group/xsl:sort</code> part of the instruction. If the feed supports <code>xsl:iterate</code>
     * then the item corresponds to an item selected in the lookahead, which is used to evaluate the <code>xsl:next-iteration</code>
     * condition part of the instruction.
     * @param item selected either by <code>xsl:for-each-group</code> or by <code>xsl:iterate</code>
     */
    protected internal abstract Sequence processGroundedItem(Item item);

    // PendingItem represents an end-user item (which might be a grounded value or
    // a temporary tree) for which events are still being streamed.

    public abstract class PendingItem 
    {

        /// <summary>
        /// Index into valuesReadyToBeOutput where this item's delivered value is stored.
        /// </summary>
        internal int sequenceNr;

        public PendingItem(int sequenceNr) {
            this.sequenceNr = sequenceNr;
        }

        public abstract Receiver getGatherer();

        public abstract Sequence deliver();

        public abstract void rollback();

        public int getSequenceNr() {
            return sequenceNr;
        }
    }
    

}
