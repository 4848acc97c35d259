using System.Collections.Generic;
using J2N.Text;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.type.coercion;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct;

////<summary>
///Adjustment for SequenceCoercer instruction.
/// 
/// For atomizing operators, if the operand is a node, this inserts PullPushCopier before the
/// coercer to push the atomized values. Otherwise, passes the sequence to the coercer to
/// be processed in one hit.
////</summary>
public class CoercerAdjunct : ComposingAdjunct, FeedMaker {

    /**
     * Compute the streamability of this construct
     *
     * @param contextInfo the context item
     * @param reasons     if not null, an empty list into which reasons are put
     * @return the streamability of the construct
     */
    /*@NotNull*/
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
        // When the required type is a node type, coercion adds no consumption of its own, so the
        // operand's posture and sweep pass through unchanged.
        SequenceCoercer sc = (SequenceCoercer)getExpression();
        ItemType requiredType = sc.getItemType();
        if (requiredType.getGenre() == Genre.XNODE || requiredType is GNodeType) {
            return Streamability.getStreamability(sc.getOperand().getChildExpression(), contextInfo, reasons);
        } else {
            return base.computeStreamability(contextInfo, reasons);
        }
    }

    public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        return makeItemFeed(watchManager, Out, context);
    }

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        SequenceCoercer sc = (SequenceCoercer)getExpression();
        // Same expression as sc; the plan decides below whether atomization is involved.
        CoercionPlan plan = ((SequenceCoercer)getExpression()).getCoercionPlan();
        // Values go straight to the coercer unless the plan atomizes and the operand may yield
        // nodes; only then are the streamed node events needed as typed values.
        if (!(plan is AtomicCoercionPlan) ||  !sc.getOperand().getChildExpression().getItemType().getUType().overlaps(UType.XNODE)) {
            return new CoercingItemFeed(getExpression(), Out, context);
        } else {
            // TypedValueFeed sits in front so the coercer receives atomized values rather than
            // node events.
            return new TypedValueFeed(new CoercingItemFeed(getExpression(), Out, context), context);
        }

    }

    public override WatchMaker getWatchMaker(bool forGrouping) {
        return base.getWatchMaker(forGrouping);
    }

    /// <summary>
    /// CoercingItemFeed: class to apply the coercion plan to each item
    /// </summary>
    public class CoercingItemFeed : ItemFeed {
        private CoercionPlan plan;
        private ItemType requiredType;
        private CoercionRequest request;

        public CoercingItemFeed(Expression coercer, ItemFeed result, XPathContext context)
            : base(coercer, result, context) {
            SequenceCoercer sc = (SequenceCoercer)getExpression();
            plan = sc.getCoercionPlan();
            requiredType = sc.getItemType();
            // The request itself allows any sequence; the item-level check against requiredType is
            // done by the plan in append.
            request = new CoercionRequest(SequenceType.ANY_SEQUENCE, coercer.getConfiguration(), sc.getRoleSupplier(),
                    getExpression().getLocation());
        }

        /**
         * Consume an item (coerce it)
         *
         * @param item the input item
         * @throws net.sf.saxon.trans.XPathException
         *          if a failure occurs
         */
        public override void append(Item item) {
            // One input item may coerce to zero, one or several items, so the result is iterated
            // and each one forwarded.
            processItems(plan.coerceItem(item, requiredType, request).iterate(), getResultFeed());
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            return base.startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId) {
            base.endSelectedParentNode(locationId);
        }

        public override void close() {
            base.close();
        }
    }
}
