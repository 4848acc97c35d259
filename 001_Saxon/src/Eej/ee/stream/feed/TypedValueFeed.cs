using System;
using Saxon.Ejava.util;
using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.tree.util;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.feed {

    /**
     * TypedValueFeed computes the typed value of all the nodes selected by the trigger, or the
     * atomized value of items that are not nodes, and passes these values to a downstream output
     * destination.
     */

    public class TypedValueFeed : AbsorptionFeed {

        public TypedValueFeed(ItemFeed result, XPathContext context) :
            base(result, context) {
        }

        /**
         * Make a PendingItem to handle the next node that is selected by this feed
         *
         * @param sequenceNr the ordinal value of the item, counting 0, 1, 2, ...
         * @param node       the node being selected
         * @return a newly created PendingItem
         */

        protected internal override PendingItem makePendingItem(int sequenceNr, FleetingParentNode node) {
            return new PendingTypedValue(sequenceNr, node);
        }

        /**
         * Method to take action with a grounded value that is obtained when a selected node's subtree
         * has been completely read. This is not an abstract method: the default implementation does
         * nothing. It can be over-ridden in concrete subclasses.
         * @param item the value obtained from the buffer
         * @return the result of post-processing the item, which might be a Sequence when streaming an
         *         xsl:iterate body, or null in the case of non-streaming actions
         */
        protected internal override Sequence processGroundedItem(Item item) {
            // Atomic values are already atomized; nodes and arrays are atomized, and any other
            // item, such as a map or function, raises FOTY0013.
            if (item is AtomicValue) {
                return item;
            } else if (item is NodeInfo) {
                return item.atomize();
            } else if (item is ArrayItem) {
                return item.atomize();
            } else {
                dynamicError(new XPathException(
                                        "Cannot atomize item of type " + Saxon.Hej.type.Type.displayTypeName(item),
                                        "FOTY0013"));
                // Reached only if dynamicError returns without throwing; the item then contributes
                // nothing.
                return null;
            }
        }


        /*@Nullable*/
        private Saxon.Ejava.lang.StringBuilder buffer;
        /// <summary>
        /// Nesting depth of the element or document currently being read; 0 means the next event is
        /// at the top level of the selected items.
        /// </summary>
        private int depth;


        public override void startDocument(int properties) {
            if (depth == 0) {
                // A new buffer is allocated only on entering a top-level node, so the text of
                // nested descendants is collected into the same buffer.
                buffer = new Saxon.Ejava.lang.StringBuilder(256);
            }
            depth++;
        }

        public override void endDocument() {
            depth--;
            if (depth == 0) {
                // Leaving the outermost document emits its collected text as a single string
                // value; for example, <a>x<b>y</b></a> yields "xy".
                append(new StringValue(buffer.ToString()));
            }
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
            if (depth == 0) {
                buffer = new Saxon.Ejava.lang.StringBuilder(256);
            }
            depth++;
        }

        public override void startElement(
                NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                Location location, int properties) {
            startElement(elemName, type, location, properties);
        }

        public override void @namespace(String prefix, NamespaceUri namespaceUri, int properties) {
            if (depth == 0) {
                // A namespace or attribute node arriving at the top level contributes its own
                // value as a separate string; inside an element it is ignored.
                characters(namespaceUri.toUnicodeString(), Loc.NONE, properties);
            }
        }

        public override void attribute(
                NodeName attName, SimpleType typeCode, String value, Location location, int properties) {
            if (depth == 0) {
                characters(StringView.of(value), location, properties);
            }
        }

        public override void startContent() {
        }

        public override void endElement() {
            depth--;
            if (depth == 0) {
                append(new StringValue(buffer.ToString()));
            }
        }

        public override void characters(UnicodeString chars, Location location, int properties) {
            if (depth == 0) {
                // Top-level text becomes its own value at once; nested text is buffered until the
                // enclosing node ends.
                append(new StringValue(chars.tidy()));
            } else {
                buffer.append(chars);
            }
        }

        public override void processingInstruction(String name, UnicodeString data, Location location, int properties) {
            if (depth == 0) {
                // A top-level processing instruction or comment contributes its content as a
                // string; inside an element it is ignored.
                characters(data, location, properties);
            }
        }

        public override void comment(UnicodeString content, Location location, int properties) {
            if (depth == 0) {
                characters(content, Loc.NONE, properties);
            }
        }


        private class PendingTypedValue : PendingItem {
            public UnicodeBuilder buffer;
            public FleetingParentNode node;

            public PendingTypedValue(int sequence, FleetingParentNode node) : base(sequence) {
                buffer = new UnicodeBuilder();
                this.node = node;
            }

            public override Receiver getGatherer() {
                return new StringValueGatherer(buffer);
            }

            public override Sequence deliver() {
                // The gathered text is set on the fleeting node before atomizing, because the
                // node's string value is not available until its subtree has been read.
                node.setStringValue(buffer.toUnicodeString());
                return node.atomize();
            }

            public override void rollback() {
                // Discards any partial text so that a restarted gathering does not append to stale
                // content.
                buffer.clear();
            }
        }

    }
}
