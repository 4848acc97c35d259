using System;
using System.Runtime.CompilerServices;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Decimal = System.Decimal;
using Type = Saxon.Hej.type.Type;


namespace Saxon.Eej.ee.stream.watch {
  /// 
  /// This class represents a watch issued by the WatchManager on behalf of the
  /// StreamWait or Merge instruction. The watch matches nodes in a document.
  /// They are matched using a supplied pattern.
  /// 
  public class Trigger : PatternWatch {
    private readonly ItemFeed action;
    private readonly XPathContext selectionContext;
    private bool matchCurrentGroup = false;

    /// <summary>
    /// Selection is set through setSelection so the current-group flag is derived from the pattern
    /// when the trigger is built.
    /// </summary>
    public Trigger(Pattern selection, ItemFeed action, XPathContext selectionContext) : base() {
      this.action = action;
      this.selectionContext = selectionContext;
      setSelection(selection);
    }

    public override bool matchesNode(FleetingNode node, XPathContext context) {
      // Matches against the selection context captured at construction rather than the caller's
      // context, so the pattern sees the variables it was compiled with.
      return base.matchesNode(node, selectionContext);
    }

    public ItemFeed getAction() {
      return action;
    }

    /// 
    /// Open the action on the selected stream of items. The method is called after the actionable
    /// fragment has matched
    /// 
    /// a structure that can be used for the feed to terminate the evaluation of the action
    /// before processing all the input.
    /// 
    public override void open(Terminator terminator) {
      FleetingParentNode node = getAnchorNode();
      // Early exit is allowed only when the trigger is anchored on a document node. The supplied
      // terminator is replaced so that a feed that no longer needs input can end the whole parse.
      if (node != null && node.getNodeKind() == Type.DOCUMENT) {
        terminator = new TerminatorInnerClass(this);
      }
      action.open(terminator);
    }

    private class TerminatorInnerClass : Terminator {
      private readonly Trigger outerInstance;

      public TerminatorInnerClass(Trigger outerInstance) {
        this.outerInstance = outerInstance;
      }

      /// 
      /// Terminate the feed
      /// 
      public override void terminate() {
        // Aborts the parse by throwing. The WatchManager catches this, closes open elements and
        // the document, reports a warning, then rethrows.
        throw new QuitParsingException(false);
      }
    }

    /// 
    /// Notify the start of a selected element. This event is notified when the start element tag for this node
    /// is read, not when the end tag is read. Returns a receiver to be used to receive the selected element.
    ///
    /// The action is to push the element on a feed
    ///
    /// the node that matches the selection pattern
    /// 
    /// the location of the element. This is needed to create a node handle or to take a snapshot.
    /// 
    /// a receiver to receive the contents of the element, up to and including its matching end element event.
    ///      Return null if no output is required to be pushed down the pipeline.
    /// 
    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
      return action.startSelectedParentNode(node, locationId);
    }

    public override void endSelectedParentNode(Location locationId) {
      action.endSelectedParentNode(locationId);
    }

    public override void processItem(Item item) {
      action.append(item);
    }

    /// 
    /// Notify the end of the document. This is notified for documents only if the document node itself
    /// matches the selection pattern; it is notified at the end of the document itself (that is, after
    /// all descendant nodes, but before any ProcessingInstructions or Comments that follow the document's
    /// closing end tag).
    ///
    /// The trigger must pass on the event to the action
    /// 
    public override void close() {
      action.close();
    }

    public bool isMatchCurrentGroup() {
      return matchCurrentGroup;
    }

    public override void setSelection(Pattern selection) {
      base.setSelection(selection);
      // The flag is only ever set here, never cleared. If a later selection does not match the
      // current group, an earlier true value remains.
      if (selection.matchesCurrentGroup()) {
        setMatchCurrentGroup(true);
      }
    }

    public void setMatchCurrentGroup(bool matchCurrentGroup) {
      this.matchCurrentGroup = matchCurrentGroup;
    }
  }

}
