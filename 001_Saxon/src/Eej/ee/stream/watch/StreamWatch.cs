/*
 * A watch that matches only the document node and then hands control to the inversion's own watch.
 * When the WatchManager reports the document start, startSelectedParentNode makes the document
 * node the current item of the shared context. It then wraps the manager's outputter in a
 * DecomposingFeed, builds the inversion's watch over that feed, anchors it to the document node
 * and registers it. The watch keeps no anchor itself and forwards no events.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Decimal = System.Decimal;
using Type = Saxon.Hej.type.Type;
namespace Saxon.Eej.ee.stream.watch {
  /// 
  /// This class represents a watch that matches document nodes. When the document starts,
  /// it obtains a watch from the inversion and registers it with the WatchManager.
  /// 
  public class StreamWatch : AbstractWatch {
    private readonly Inversion action;
    private readonly WatchManager watchManager;
    private readonly XPathContext context;

    public StreamWatch(Inversion action, WatchManager watchManager, XPathContext context) : base() {
      this.action = action;
      this.watchManager = watchManager;
      this.context = context;
    }

    public override bool matchesNode(FleetingNode node, XPathContext context) {
      // Only node kind is tested; the context argument is ignored in favour of none.
      return node.getNodeKind() == Type.DOCUMENT;
    }

    public override bool matchesNodesOfKind(UType kind) {
      // True for any kind set that includes document nodes.
      return kind.subsumes(UType.DOCUMENT);
    }

    public override void setAnchorNode(FleetingParentNode anchor) {
    }

    public override FleetingParentNode getAnchorNode() {
      return null;
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
      Inversion inv = action;
      ManualIterator iter = new ManualIterator(node);
      // The current iterator must be set before getWatch, so the inversion's watch is built with
      // the document node as context item.
      context.setCurrentIterator(iter);
      ItemFeed feed = new DecomposingFeed(watchManager.getOutputter(), context);
      Watch watch = inv.getWatch(watchManager, feed, context);
      watch.setAnchorNode(node);
      // With autoClose true, addWatch opens the new watch with the shared Terminator.
      watchManager.addWatch(watch, true);
      // A null receiver means the manager opens and pushes no output stream for this watch.
      return null;
    }

    public override void endSelectedParentNode(Location locationId) {
    }
  }

}
