/*
 * Evaluates a square array constructor in which one member is read by streaming. The index of the
 * consuming member is found through findConsumingArg and kept in consumingArg. The feed evaluates
 * the members before that index at open and collects the streamed items as they are appended. At
 * close it evaluates the remaining members and sends a single array, with members in operand
 * order, before closing the next outputter.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct {

    /**
     * A StreamingAdjunct for an "array block", that is, a SquareArrayConstructor
     * where one of the members is evaluated by streaming.
     * For such an expression all the other members before it must be evaluated before any input is read on
     * the streamed input, so we can evaluate them directly and buffer the results.
     */

    public class ArrayBlockAdjunct : TransmissionAdjunct, FeedMaker {

        /// <summary>
        /// -1 marks the index as not yet located; both getWatchMaker and makeItemFeed refresh it
        /// through findConsumingArg before use.
        /// </summary>
        private int consumingArg = -1;

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
            return base.getWatchMaker(forGrouping);
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
            return new SquareArrayFeed((SquareArrayConstructor)getExpression(), consumingArg, @out, context);
        }

        private class SquareArrayFeed : ItemFeed {
            internal int consumingArg;
            internal IList<GroundedValue> members;

            internal IList<Item> consumingMember = new List<Item>();

            public SquareArrayFeed(SquareArrayConstructor exp, int arg, ItemFeed result, XPathContext context) :
                base(exp, result, context) {
                consumingArg = arg;
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
                SquareArrayConstructor sac = (SquareArrayConstructor)getExpression();
                members = new List<GroundedValue>();

                // Members before the consuming one are fully evaluated before any streamed item
                // arrives. For example, with operands [a, streamed, b] and consumingArg 1, only a
                // is evaluated here.
                for (int i = 0; i < consumingArg; i++) {
                    GroundedValue gv = SequenceExtent.from(sac.getOperanda().getOperand(i).getChildExpression().iterate(getContext()));
                    members.Add(gv);
                }
            }

            public override void append(Item item) {
                consumingMember.Add(item);
            }

            public override void close() {
                // All appended items form one member, so a streamed member yielding three items
                // becomes one member holding a three-item sequence, not three members.
                members.Add(SequenceExtent.makeSequenceExtent(consumingMember));

                SquareArrayConstructor sac = (SquareArrayConstructor)getExpression();

                Outputter pushedOutputter = getNextOutputter();

                // Members after the consuming one are evaluated only once the stream has delivered
                // its items; in the example above, b is evaluated here.
                for (int i = consumingArg + 1; i < sac.getOperanda().getNumberOfOperands(); i++) {
                    GroundedValue gv = SequenceExtent.from(sac.getOperanda().getOperand(i).getChildExpression().iterate(getContext()));
                    members.Add(gv);
                }

                ArrayItem result = new SimpleArrayItem(members);
                pushedOutputter.append(result);
                pushedOutputter.close();
            }
        }
    }
}
