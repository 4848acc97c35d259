/*
 * Reports fn:trace messages for a streamed operand, one per streaming event (open, each item,
 * start and end of each document or element, close), while passing every event on unchanged to the
 * downstream feed. Each TraceFeed takes a prefix "trace N: " from the shared static counter when
 * it is constructed, and takes its label in open, so open must precede the other events. Messages
 * go to the controller's trace listener when tracing is on, otherwise to the trace-function
 * destination logger if one is set, and are dropped when neither exists. A stack of started parent
 * nodes lets each end event report the same node as its start.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.adjunct
{
  /// <summary>
  /// This class deals with Trace expressions in the case where the operand has a streaming adjunct.
  /// Note that trace/3 is unusable, because the thing being traced has effectively been consumed.
  /// </summary>
  public class TraceStreamer : TransmissionAdjunct, FeedMaker
  {
    /// <summary>
    /// Static counter shared by every TraceFeed; each construction takes the current value and then
    /// increments it, so the first feed gets prefix "trace 0: " and the second "trace 1: ".
    /// </summary>
    public static int sequenceNr;

    public override FeedMaker getFeedMaker(int arg)
    {
      return arg == 0 ? this : base.getFeedMaker(arg);
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
      return new TraceFeed((SystemFunctionCall)getExpression(), output, context);
    }

    private class TraceFeed : ItemFeed
    {
      private string label;
      private string seq;
      /// <summary>
      /// Holds parent nodes whose start has been reported but whose end has not;
      /// endSelectedParentNode pops it, so start and end calls must stay balanced.
      /// </summary>
      private Stack<FleetingParentNode> stack;

      public TraceFeed(SystemFunctionCall exp, ItemFeed result, XPathContext context)
        : base(exp, result, context)
      {
        seq = "trace " + (sequenceNr++) + ": ";
        stack = new Stack<FleetingParentNode>();
      }

      public override void open(Terminator terminator)
      {
        base.open(terminator);
        var call = (SystemFunctionCall)getExpression();
        var fn = (Trace)call.getTargetFunction();
        // The label comes from the second argument of trace, if present, evaluated once when the feed opens,
        // so every message in this pass uses the same label.
        label = call.getArity() > 1 ? call.getArg(1).evaluateItem(getContext()).getStringValue() : "trace";
        // With a call trace($x, "books") on the first feed created, this emits "trace 0: books:
        // open".
        emit("open", null);
      }

      public override void append(Item item)
      {
        emit("item", item);
        ((Receiver)getNextOutputter()).append(item);
      }

      public override void close()
      {
        emit("close", null);
        getNextOutputter().close();
      }

      public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
      {
        // Document nodes are reported as startDocument and every other node kind as startElement;
        // the end event repeats the same test on the popped node.
        if (node.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT)
        {
          emit("startDocument", node);
        }
        else
        {
          emit("startElement", node);
        }
        stack.Push(node);
        return getResultFeed().startSelectedParentNode(node, locationId);
      }

      public override void endSelectedParentNode(Location locationId)
      {
        FleetingParentNode node = stack.Pop();
        if (node.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT)
        {
          emit("endDocument", node);
        }
        else
        {
          emit("endElement", node);
        }
        getResultFeed().endSelectedParentNode(locationId);
      }

      private void emit(string phase, Item val)
      {
        // Message layout is prefix, label, ": ", phase; for example "trace 3: trace: item" when no
        // label argument was given.
        var message = seq + label + ": " + phase;
        var controller = getContext().getController();
        if (controller.isTracing())
        {
          var fn = (Trace)((SystemFunctionCall)getExpression()).getTargetFunction();
          fn.notifyListener(message, val, getContext());
        }
        else
        {
          // With tracing off and no destination set, the message is silently skipped.
          var @out = (Logger)controller.getTraceFunctionDestination();
          if (@out != null)
          {
            Trace.traceItem(val, message, @out);
          }

        }
      }
    }
  }
}
