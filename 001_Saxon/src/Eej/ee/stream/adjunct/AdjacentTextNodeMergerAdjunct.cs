/*
 * Evaluates an adjacent-text-node merger while streaming. When the merger's sweep is consuming,
 * getWatchMaker builds a streaming pattern from the base expression and links a Trigger to a
 * SimpleContentFeed; otherwise it returns null. makeItemFeed instead returns a feed that gathers
 * runs of consecutive non-empty text in a buffer, whether the text arrives as text-node items or
 * as characters events. It emits each run as a single text node when any other item or structural
 * event arrives, or on close.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.s9api;
using Saxon.Hej.om;
using Saxon.Hej.tree;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.str;
using static Saxon.Hej.s9api.Location;

namespace Saxon.Eej.ee.stream.adjunct {

    /**
     * A StreamingAdjunct for an AdjacentTextNodeMerger expression, used to merge adjacent text nodes
     * in a document construction operation.
     */

    public class AdjacentTextNodeMergerAdjunct : TransmissionAdjunct, FeedMaker {

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            AdjacentTextNodeMerger expr = (AdjacentTextNodeMerger)getExpression();
            // A watch is built only when the merger consumes its input; for any other sweep the
            // method returns null.
            if (Streamability.getSweep(expr) == Sweep.CONSUMING) {
                Expression content = expr.getBaseExpression();
                // The pattern is null when the base expression cannot be turned into a streaming
                // pattern, and then no watch maker is produced.
                Pattern selection = StreamingPatternMaker.makeStreamingPattern(content, getConfiguration(), null);
                if (selection != null) {
                    return (watchManager, @out, context) => {
                        SimpleContentFeed sf = new SimpleContentFeed(@out);
                        Trigger w = new Trigger(selection, sf, context);
                        // The trigger takes its pipeline configuration from the watch manager that
                        // will notify it.
                        w.setPipelineConfiguration(watchManager.getPipelineConfiguration());
                        return w;
                    };
                } else {
                    return null;
                }
            } else {
                return null; // coalescing is a no-op on absorbed input
            }
        }

        /**
         * Make an ItemFeed used for processing the output of the feed on this adjunct
         *
         * @param watchManager for handling start and end element events
         * @param out       the place where the results are sent
         * @param context   the dynamic evaluation context
         * @return the constructed ItemFeed
         */

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new AdjacentTextNodeMergerFeed(getExpression(), @out, context);
        }

        private class AdjacentTextNodeMergerFeed : ItemFeed {

            /// <summary>
            /// Set when the buffer holds text that has not yet been emitted; flush clears it
            /// together with the buffer.
            /// </summary>
            private bool prevText;
            private readonly UnicodeBuilder buffer = new UnicodeBuilder();

            internal AdjacentTextNodeMergerFeed(Expression exp, ItemFeed result, XPathContext context) :
                base(exp, result, context) {
            }


            /// <summary>
            /// Text-node items are buffered, not passed on. Zero-length text is dropped and does
            /// not set prevText, so it never produces an empty text node. For example, appending
            /// text "ab", then "", then "c", then an element yields one text node "abc" followed by
            /// the element.
            /// </summary>
            public override void append(Item item) {
                if (AdjacentTextNodeMerger.isTextNode(item)) {
                    UnicodeString v = item.getUnicodeStringValue();
                    if (!v.isEmpty()) {
                        buffer.accept(v);
                        prevText = true;
                    }
                } else {
                    // A non-text item ends the current run of text, so the pending text node is
                    // sent before the item and document order is kept.
                    flush();
                    getNextOutputter().append(item);
                }
            }

            /// <summary>
            /// Characters events go into the same buffer as text-node items, so text from both
            /// sources is merged into one node.
            /// </summary>
            public override void characters(UnicodeString chars, Location location, int properties) {
                if (!chars.isEmpty()) {
                    buffer.accept(chars);
                    prevText = true;
                }
            }

            private void flush() {
                if (prevText) {
                    // The merged run is emitted as a parentless text node whose string value is
                    // the whole buffer.
                    Orphan o = new Orphan(getPipelineConfiguration().getConfiguration());
                    o.setNodeKind(Saxon.Hej.type.Type.TEXT);
                    o.setStringValue(buffer.toUnicodeString());
                    getNextOutputter().append(o);
                    buffer.clear();
                }
                prevText = false;
            }

            public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
                // Structural events flush any pending text, so buffered text is emitted at these
                // boundaries.
                flush();
                base.startElement(elemName, typeCode, location, properties);
            }

            public override void startElement(
                    NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                    Location location, int properties) {
                flush();
                base.startElement(elemName, type, attributes, namespaces, location, properties);
            }

            public override void endElement() {
                flush();
                base.endElement();
            }

            public override void processingInstruction(String name, UnicodeString data, Location location, int properties) {
                flush();
                base.processingInstruction(name, data, location, properties);
            }

            public override void comment(UnicodeString content, Location location, int properties) {
                flush();
                base.comment(content, location, properties);
            }

            /// <summary>
            /// Pending text is flushed before the next outputter is closed, so a trailing run of
            /// text is not lost.
            /// </summary>
            public override void close() {
                flush();
                getNextOutputter().close();
            }
        }
    }
}
