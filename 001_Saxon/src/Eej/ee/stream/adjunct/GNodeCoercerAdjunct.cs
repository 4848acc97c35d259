/*
 * Streaming support for a GNodeSequenceConverter. Streamability analysis and the streaming pattern
 * both go to the converter's base expression. At run time, items pass through a GNodeCoercerFeed
 * built on the converter itself.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.type.coercion;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Adjunct to the conversion of items in a sequence.
     */
    public class GNodeCoercerAdjunct : TransmissionAdjunct, FeedMaker
    {
        public override PostureAndSweep computeStreamability(
            ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            // The converter adds no posture or sweep of its own, so the result is what its base
            // expression yields under the same context and reasons list.
            return Streamability.getStreamability(
                ((GNodeSequenceConverter)getExpression()).getBaseExpression(), contextInfo, reasons);
        }

        override public ItemFeed makeItemFeed(WatchManager watchManager,
                                  ItemFeed output, XPathContext context)
                
        {
            return new GNodeCoercerFeed(getExpression(), output, context);
        }

        public override Pattern toStreamingPattern(Configuration config)
        {
            return Streamability.toStreamingPattern(((GNodeSequenceConverter)getExpression()).getBaseExpression(), config);
        }
    }
}
