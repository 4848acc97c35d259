using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct;


/// <summary>
/// This class provides the adjunct for current-merge-group(). When the expression is grounded,
/// the items of the group are collected as they arrive, and all of them are delivered
/// when the group is closed.
/// </summary>
/// <remarks>
/// Streamability semantics of current-merge-group(): it has streamability GROUNDED.
/// </remarks>
/*@NotNull*/
public class CurrentMergeGroupStreamer : TransmissionAdjunct {

    /*@NotNull*/
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, /*@Nullable*/ IList<string> reasons) {
        return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
    }

    public override Pattern toStreamingPattern(Hej.Configuration config) {
        return AnchorPattern.getInstance();
    }


    public override Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp, ItemFeed Out, XPathContext context) {
        // The anchor pattern fires on the context node itself, so every item of the current group
        // reaches the feed.
        return new Trigger(AnchorPattern.getInstance(), makeItemFeed(watchManager, Out, context), context);
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        // Only a grounded posture needs the items collected; otherwise they are passed straight
        // through.
        if (Streamability.getPosture(getExpression()) == Posture.GROUNDED) {
            return new GroupingFeed(Out, context);
        } else {
            return Out;
        }
    }

    private class GroupingFeed : ItemFeed
    {
        private IList<Item> group;

        public GroupingFeed(ItemFeed Out, XPathContext context) : base(Out,context)
        {
        }

        public override void open(Terminator terminator) {
            // A fresh list per open, so items from one group never carry over to the next.
            group = new List<Item>();
        }

        public override void append(Item item) {
            group.Add(item);
        }

        public override void close() {
            // Downstream is opened only at close, so it sees nothing until the whole group has
            // arrived.
            getResultFeed().open(getTerminator());
            foreach (Item groupItem in group) {
                ((Receiver)getNextOutputter()).append(groupItem);
            }
            getNextOutputter().close();
        }
    }
}
