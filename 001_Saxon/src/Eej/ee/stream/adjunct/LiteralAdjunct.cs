/*
 * Streaming support for a literal constant, which is always grounded and motionless. Its feed
 * ignores any incoming items and, when opened, writes the literal's value to the next outputter.
 * An empty-sequence literal produces a pattern that cannot match and a feed that writes nothing.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streaming adjunct for literal Values. This provides always-streamable code to evaluate
    /// a Value that has already been computed.
    /// 

    public class LiteralAdjunct : StreamingAdjunct, FeedMaker
    {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }

        public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            // Any non-empty literal uses the base class's pattern conversion.
            if (Literal.isEmptySequence((Literal)getExpression())) {
                // treat it as a erroneous pattern that cannot match
                return new ItemTypePattern(ErrorType.getInstance());
            } else {
                return base.toStreamingPattern(config);
            }
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, Saxon.Hej.expr.XPathContext context)
        {
            return new LiteralItemFeed(getExpression(), output, context);
        }

        public class LiteralItemFeed : ItemFeed
        {
            internal LiteralItemFeed(Expression exp, ItemFeed output, Saxon.Hej.expr.XPathContext context)
                : base(exp, output, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                Outputter nextOutputter = getNextOutputter();
                // An empty literal writes nothing. A value that is a single Item is appended
                // directly, and any other value is sent item by item through processItems.
                if (!Literal.isEmptySequence(getExpression())) {
                    GroundedValue val = ((Literal)getExpression()).getGroundedValue();
                    if (val is Item) {
                        ((Receiver)nextOutputter).append((Item)val);
                        return;
                        
                    } else {
                        // it's a sequence value
                        ItemFeed.processItems(val.iterate(), nextOutputter);
                    }
                }

            }

            /// <summary>
            /// Incoming items are dropped, because the output depends only on the literal.
            /// </summary>
            public override void append(Item item)
            {
            }


        }
    }
}
