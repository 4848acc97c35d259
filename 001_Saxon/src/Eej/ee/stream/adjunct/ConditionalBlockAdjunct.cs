/*
 * Streams a conditional block whose children are split around one consuming child. Children before
 * it run in open, the consuming child's streamed events arrive through the receiver methods, and
 * children after it run in close. A shared flag, empty, records whether anything significant has
 * been written at the top level. On-empty children after the consuming one run only while the flag
 * is still set. On-non-empty output produced while it is set goes into tentativeContent, which is
 * replayed to the next outputter as soon as the block becomes non-empty and is never replayed
 * otherwise.
 */
using System.Collections.Generic;
using J2N.Text;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Receiver = Saxon.Hej.@event.Receiver;

namespace Saxon.Eej.ee.stream.adjunct;

/// <summary>
/// Adjunct for a ConditionalBlock instruction. 
/// 
/// A ConditionalBlock has an array of children, each of which is marked as conditional or unconditional.
/// Conditional operands are execued only if previous operands have produced an empty result. To allow
/// this to happen lazily (when streaming), we push the content of any unconditional operand to a buffer.
/// This buffer is then replayed if a conditional operand turns out to be needed.
///
/// Whereas for a normal execution of an xsl:choose instruction, there is a single operand which dominates with
/// a ConsumingOperand usage, when evaluating streamability it is likely that there are multiple operands which
/// are ConsumingOperands. Of these only the first will actually execute; the others will switch to consuming 
/// the pushed copy of the buffer.
/// </summary>
public class ConditionalBlockAdjunct : TransmissionAdjunct, FeedMaker {

    /// <summary>
    /// Index of the child that consumes the streamed input. It stays -1 until findConsumingArg
    /// computes it, and the current value is passed back in on each call.
    /// </summary>
    private int consumingArg = -1;

    public override WatchMaker getWatchMaker(bool forGrouping) {
        consumingArg = findConsumingArg(getExpression(), consumingArg);
        return base.getWatchMaker(forGrouping);
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        // Computed here as well, so the feed gets an index even when getWatchMaker has not run
        // first.
        consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
        return new ConditionalBlockFeed((ConditionalBlock)getExpression(), consumingArg, Out, context);
    }

    /// <summary>
    /// ConditionalBlockFeed: class to handle streamed execution of a ConditionalBlock instruction.
    /// </summary>
    public class ConditionalBlockFeed : ItemFeed {

        private int consumingArg;
        /// <summary>
        /// Depth of open document and element events. Only events at depth 0, or at depth 1 inside
        /// a document opened at depth 0, can make the block non-empty.
        /// </summary>
        private int level = 0;
        /// <summary>
        /// Set while a document started at level 0 is open, so that document's direct children
        /// count as top-level output.
        /// </summary>
        private bool watchForDocumentChildren;
        private bool empty = true;
        private IList<OnNonEmptyExpr> nonEmptyPendingList = new List<OnNonEmptyExpr>();
        /// <summary>
        /// Events held back while the block is empty, in arrival order, for later replay.
        /// </summary>
        private IList<OutputterEvent> tentativeContent = new List<OutputterEvent>();
        private bool consumingArgIsOnEmpty;

        internal ConditionalBlockFeed(/*@NotNull*/ ConditionalBlock exp, int arg, /*@NotNull*/ ItemFeed result,
            /*@NotNull*/ XPathContext context) : base(exp, result, context) {
            consumingArg = arg;
            // Recorded so close can reset empty to true. Output from an on-empty consuming child
            // then does not stop the on-empty children after it from running.
            consumingArgIsOnEmpty = exp.getChildExpression(arg) is OnEmptyExpr;
        }

        public IList<OutputterEvent> getTentativeContent() {
            return tentativeContent;
        }

        /// <summary>
        /// Replays the buffered events in order once the block is non-empty, then clears the buffer
        /// so each event is emitted once. While the block is still empty, nothing is written.
        /// </summary>
        public void flushIfNonEmpty() {
            if (!empty && tentativeContent.Count != 0) {
                Outputter Out = getNextOutputter();
                foreach(var c in tentativeContent) {
                    c.replay(Out);
                }
                tentativeContent.Clear();
            }
        }


        /// <summary>
        /// Marks the block non-empty only for top-level events, as the level rules allow; nested
        /// events leave the flag unchanged. In both cases it then tries to flush. For example, with
        /// a document open at level 0, an element start at level 1 sets empty to false, but one at
        /// level 2 does not.
        /// </summary>
        private void action() {
            if (level == 0 || level == 1 && watchForDocumentChildren) {
                empty = false;
            }

            flushIfNonEmpty();
        }

        public bool isEmpty() {
            return empty;
        }

        private bool isSignificant(Item item) {
            return SignificantItemDetector.isSignificant(item);
        }


        /// <summary>
        /// Runs the children before the consuming child in order. On-empty children are skipped
        /// here.
        /// </summary>
        public override void open(Terminator terminator) {
            base.open(terminator);
            ConditionalBlock cb = (ConditionalBlock)getExpression();
            Outputter Out = getNextOutputter();
            for (int o = 0; o < consumingArg; o++) {
                Expression e = cb.getChildExpression(o);
                if (e is OnEmptyExpr) {
                    // no-op
                } else if (e is OnNonEmptyExpr) {
                    // Until something significant has been written, on-non-empty output is
                    // captured into tentativeContent through an OutputterEventBuffer, so it can be
                    // released later or never at all.
                    if (empty) {
                        var buf = new OutputterEventBuffer();
                        buf.setBuffer(tentativeContent);
                        processItems(e.iterate(getContext()), buf);
                    } else {
                        processItems(e.iterate(getContext()), Out);
                    }
                } else {
                    // Unconditional children write straight to the outputter. The first
                    // significant item clears empty and flushes pending tentative content before
                    // that item is appended, which keeps the buffered content ahead of it in the
                    // output.
                    SequenceTool.supply(e.iterate(getContext()), item => {
                        if (empty && isSignificant(item)) {
                            empty = false;
                            flushIfNonEmpty();
                        }
                        ((Receiver)Out).append(item);
                    });
                }
            }
        }


        public override void close() {
            if (consumingArgIsOnEmpty) {
                empty = true;
            }
            ConditionalBlock cb = (ConditionalBlock)getExpression();
            Outputter Out = getNextOutputter();
            int size = cb.size();
            // Runs the children after the consuming child in order, using the empty state left by
            // the streamed content.
            for (int o = consumingArg + 1; o < size; o++) {
                Expression e = cb.getChildExpression(o);
                if (e is OnEmptyExpr) {
                    // An on-empty child produces output only if nothing significant has appeared
                    // so far.
                    if (empty) {
                        processItems(e.iterate(getContext()), Out);
                    }
                } else if (e is OnNonEmptyExpr) {
                    if (empty) {
                        // While still empty, every on-non-empty child except the final one is
                        // buffered. The final one is skipped entirely.
                        if (o != size - 1) { // see test tokenize4
                            var buf = new OutputterEventBuffer();
                            buf.setBuffer(tentativeContent);
                            processItems(e.iterate(getContext()), buf);
                        }
                    } else {
                        processItems(e.iterate(getContext()), Out);
                    }
                } else {
                    // Same as in open, except the flag is not tested first. Flushing again is
                    // harmless because the buffer is cleared after each replay.
                    SequenceTool.supply(e.iterate(getContext()), item => {
                        if (isSignificant(item)) {
                            empty = false;
                            flushIfNonEmpty();
                        }
                        ((Receiver)Out).append(item);
                    });
                }
            }
            // this is required to close the watchManager
            Out.close();
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            // A selected parent node makes the block non-empty, and each pending on-non-empty
            // expression is evaluated to the output before events are forwarded to the result
            // feed.
            if (empty) {
                empty = false;
                foreach (OnNonEmptyExpr e in nonEmptyPendingList) {
                    Outputter Out = getNextOutputter();
                    processItems(e.iterate(getContext()), Out);
                }
            }
            return getResultFeed().startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId) {
            getResultFeed().endSelectedParentNode(locationId);
        }

        public override void startDocument(int properties) {
            // Only a document opened at the outermost level makes its children count as top-level.
            if (level == 0) {
                watchForDocumentChildren = true;
            }
            level++;
            getNextOutputter().startDocument(properties);
        }

        public override void endDocument() {
            level--;
            // The flag is cleared on any document end, whatever the level.
            watchForDocumentChildren = false;
            getNextOutputter().endDocument();
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
            // action runs before the level is incremented, so the element is judged at its own
            // depth and its descendants at greater depths.
            action();
            level++;
            getNextOutputter().startElement(elemName, typeCode, location, properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location,
                                int properties) {
            action();
            level++;
            ((Receiver)getNextOutputter()).startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) {
            action();
            getNextOutputter().@namespace(prefix, namespaceUri, properties);
        }

        public override void endElement() {
            level--;
            getNextOutputter().endElement();
        }

        public override void characters(UnicodeString chars, Location location, int properties) {
            // A single-space text event that carries this option bit and arrives while the block
            // is empty is buffered rather than treated as significant. It is replayed only if the
            // block later becomes non-empty.
            if (ReceiverOption.contains(properties, 1048576) && isEmpty() && chars.ToString().Equals(" ")) {
                tentativeContent.Add(new OutputterEvent.Text(StringConstants.SINGLE_SPACE, location, properties));
            } else {
                action();
                getNextOutputter().characters(chars, location, properties);
            }
        }

        public override void comment(UnicodeString content, Location location, int properties) {
            action();
            getNextOutputter().comment(content, location, properties);
        }

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties) {
            action();
            getNextOutputter().attribute(attName, typeCode, value, location, properties);
        }

        public override void append(Item item) {
            // This branch never calls action, so a zero-length string cannot make the block
            // non-empty.
            if (item is StringValue && ((StringValue)item).isEmpty()) {
                // zero-length string: might be used as padding text; don't regard as significant
                if (isEmpty()) {
                    tentativeContent.Add(new OutputterEvent.Append(item, Loc.NONE, 0));
                } else {
                    ((Receiver)getNextOutputter()).append(item);
                }
            } else {
                action();
                ((Receiver)getNextOutputter()).append(item);
            }
        }
    } // end of class ConditionalBlockFeed
}
