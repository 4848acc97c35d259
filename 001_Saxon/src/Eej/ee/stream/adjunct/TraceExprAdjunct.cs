/*
 * Wraps the streamed output of a trace or component-tracer expression so that each item and each
 * selected parent node passing through is bracketed by enter and leave calls on the controller's
 * trace listener. The adjunct supplies itself as the feed maker for operand 0 and builds a
 * TraceFeed around the downstream feed. The feed resolves the traced child and the listener in
 * open, so open must run before any item or node arrives. When tracing is off, the listener stays
 * null and items and nodes are forwarded with no listener calls.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.adjunct
{
  /// <summary>
  /// This class deals with TraceExpressions and ComponentTracer expressions in the case where the operand has a streaming adjunct.
  /// </summary>
  public class TraceExprAdjunct : TransmissionAdjunct, FeedMaker
  {
    /// <summary>
    /// Only operand 0, the traced operand, is fed through this adjunct; any other operand number
    /// defers to the inherited feed maker.
    /// </summary>
    public override FeedMaker getFeedMaker(int arg)
    {
      return arg == 0 ? this : base.getFeedMaker(arg);
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
    {
      return new TraceFeed(getExpression(), @out, context);
    }

    private class TraceFeed : ItemFeed
    {
      internal Traceable info;
      internal TraceListener listener;

      internal TraceFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
      {

      }

      public override void open(Terminator terminator)
      {
        base.open(terminator);
        Expression exp = getExpression();
        // The expression must be one of the two tracer kinds; any other type raises
        // IllegalStateException when the feed opens.
        if (exp is TraceExpression)
        {
          info = ((TraceExpression) exp).getChild();
        }
        else if (exp is ComponentTracer)
        {
          info = ((ComponentTracer) exp).getChild();
        }
        else
        {
          throw new IllegalStateException();
        }
        if (getContext().getController().isTracing())
        {
          listener = getContext().getController().getTraceListener();
        }
      }

      public override void append(Item item)
      {
        if (listener != null)
        {
          // Enter comes before the item is forwarded and leave after it, so downstream processing
          // of the item falls inside the listener's bracket.
          listener.enter(info, new Dictionary<string, object>(), getContext());
        }
        ((Receiver) getNextOutputter()).append(item);
        if (listener != null)
        {
          listener.leave(info);
        }
      }

      /// <summary>
      /// The leave matching this enter is deferred to endSelectedParentNode, so the listener
      /// brackets the node's whole subtree rather than one event.
      /// </summary>
      public override Receiver startSelectedParentNode(FleetingParentNode node, Saxon.Hej.s9api.Location locationId)
      {
        if (listener != null)
        {
          listener.enter(info, new Dictionary<string, object>(), getContext());
        }
        return getResultFeed().startSelectedParentNode(node, locationId);
      }

      public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId)
      {
        if (listener != null)
        {
          listener.leave(info);
        }
        getResultFeed().endSelectedParentNode(locationId);
      }
    }
  }
}
