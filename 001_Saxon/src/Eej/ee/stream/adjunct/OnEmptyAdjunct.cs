/*
 * Streams the on-empty branch of a conditional block. OnEmptyFeed writes into the block's
 * ConditionalBlockFeed and reads, once when opened, whether that block is still empty. Every item
 * and event method forwards to the base feed only when it is empty, and drops its input otherwise.
 * Closing always passes through, whatever the flag.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class OnEmptyAdjunct : TransmissionAdjunct, FeedMaker
    {
        /// <summary>
        /// The output feed is cast to ConditionalBlockFeed, so this adjunct only works with that
        /// feed as its downstream.
        /// </summary>
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new OnEmptyFeed(getExpression(), (ConditionalBlockAdjunct.ConditionalBlockFeed) @out, context);
        }

        private class OnEmptyFeed : ItemFeed
        {
            /// <summary>
            /// Set once in open. Every later append and event call uses it to decide whether to
            /// forward or drop.
            /// </summary>
            internal bool isEmpty;

            internal OnEmptyFeed(Expression expr, ConditionalBlockAdjunct.ConditionalBlockFeed next,
                XPathContext context) : base(expr, next, context) {
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
                // Emptiness is read from the downstream block when this feed opens, so it reflects
                // only content produced before that moment.
                isEmpty = ((ConditionalBlockAdjunct.ConditionalBlockFeed) getNextOutputter()).isEmpty();
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
                if (isEmpty) {
                    return base.startSelectedParentNode(node, locationId);
                }

                // When the block is not empty, no receiver is returned for the selected parent
                // node, so its content is not passed down.
                return null;
            }

            /// <summary>
            /// Items are appended straight to the downstream receiver, not through the base feed.
            /// </summary>
            public override void append(Item item) {
                if (isEmpty) {
                    ((Receiver) getNextOutputter()).append(item);
                }
            }

            public override void endSelectedParentNode(Location locationId) {
                if (isEmpty) {
                    base.endSelectedParentNode(locationId);
                }
            }

            /// <summary>
            /// close always runs, even when output was suppressed, so downstream is closed either
            /// way.
            /// </summary>
            public override void close() {
                base.close();
            }

            /// <summary>
            /// The document, element, namespace, attribute, content, text, comment and
            /// processing-instruction events below all use the same guard. A suppressed start event
            /// therefore never gets an unmatched end event downstream.
            /// </summary>
            public override void startDocument(int properties) {
                if (isEmpty) {
                    base.startDocument(properties);
                }
            }

            public override void endDocument() {
                if (isEmpty) {
                    base.endDocument();
                }
            }

            public override void startElement(NodeName elemName, SchemaType typeCode, Location location,
                int properties) {
                if (isEmpty) {
                    base.startElement(elemName, typeCode, location, properties);
                }
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                NamespaceMap namespaces, Location location, int properties) {
                if (isEmpty) {
                    base.startElement(elemName, type, attributes, namespaces, location, properties);
                }
            }

            public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) {
                if (isEmpty) {
                    base.@namespace(prefix, namespaceUri, properties);
                }
            }

            public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location,
                int properties) {
                if (isEmpty) {
                    base.attribute(attName, typeCode, value, location, properties);
                }
            }

            public override void startContent() {
                if (isEmpty) {
                    base.startContent();
                }
            }

            public override void endElement() {
                if (isEmpty) {
                    base.endElement();
                }
            }

            public override void characters(UnicodeString chars, Location location, int properties) {
                if (isEmpty) {
                    base.characters(chars, location, properties);
                }
            }

            public override void processingInstruction(string name, UnicodeString data, Location location,
                int properties) {
                if (isEmpty) {
                    base.processingInstruction(name, data, location, properties);
                }
            }

            public override void comment(UnicodeString content, Location location, int properties) {
                if (isEmpty) {
                    base.comment(content, location, properties);
                }
            }
        }
    }
}
