using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.@event;
using Saxon.Hej.regex;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Expression = Saxon.Hej.expr.Expression;
using XPathContext = Saxon.Hej.expr.XPathContext;

namespace Saxon.Eej.ee.stream.adjunct
{
  /// <summary>
  /// This class deals with treat expressions in the case where the operand is a streaming adjunct
  /// </summary>
  public class TreatFnStreamer : TransmissionAdjunct, FeedMaker
  {
    /// <summary>
    /// The treat check is done as a cardinality check applied to the items as they stream past.
    /// </summary>
    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
      return new CardinalityCheckingFeed(getExpression(), output, context);
    }
  }
}
