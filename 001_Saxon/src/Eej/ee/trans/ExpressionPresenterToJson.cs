using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans {
    /**
     * A Receiver that builds a representation of the expression tree using JSON
     */
    public class ExpressionPresenterToJson : ProxyReceiver {
        private readonly JSONEmitter @out;
        /// <summary>
        /// True after a start tag until the first child opens the "C" array, or until the element
        /// ends.
        /// </summary>
        private bool pending = false;
        /// <summary>
        /// Open-element depth; the outermost map is closed by endDocument, not by endElement.
        /// </summary>
        private int level = 0;

        public ExpressionPresenterToJson(JSONEmitter @out, PipelineConfiguration pipe) :
            base(new Sink(pipe)) {
            this.@out = @out;
        }

        /**
         * Notify the start of an element node
         *
         * @param elemName    the name of the element
         * @param type        the type annotation of the element
         * @param attributes  the attributes of the element
         * @param namespaces  the in-scope namespaces of the element
         * @param location    an object providing information about the module, line, and column where the node originated
         * @param properties  additional information about the output node
         */

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                         NamespaceMap namespaces, Location location, int properties)  {
            // The first child of an element opens its "C" array; later siblings reuse it because
            // their ends reset pending to false.
            if (pending) {
                @out.writeKey(new UnicodeChar('C'));
                @out.startArray(false);
            }
            @out.startMap(false);
            @out.writeKey(new UnicodeChar('N'));
            @out.writeAtomicValue(new StringValue(elemName.getLocalPart()));
            // Attributes become keys in the element's map, by local name only.
            foreach (AttributeInfo att in attributes) {
                @out.writeKey(StringView.of(att.getNodeName().getLocalPart()));
                @out.writeAtomicValue(new StringValue(att.getValue()));
            }
            pending = true;
            level++;
        }

        public override void endElement() {
            // If pending is still set, the element had no children and no array was opened.
            if (!pending) {
                // the element had children: close the array holding them
                @out.endArray();
            }
            if (--level > 0) {
                @out.endMap();
            }
            pending = false;
        }

        /// <summary>
        /// A processing instruction adds a key/value pair to the map of the current element.
        /// </summary>
        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) {
            @out.writeKey(StringView.of(target));
            @out.writeAtomicValue(new StringValue(data));
        }

        public override void endDocument() { @out.endMap(); }


        public override void close() {
            @out.close();
        }
    }
}
