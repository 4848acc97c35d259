using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Tests.Event
{
    /// <summary>End of a test pipeline: writes each event it receives as one line.</summary>
    internal class EventRecorder : SequenceReceiver
    {
        /// <summary>
        /// Events are kept in the order received, so tests can compare the whole stream with one
        /// list.
        /// </summary>
        public readonly List<string> events = new List<string>();

        public EventRecorder(PipelineConfiguration pipe) : base(pipe)
        {
        }

        public override void open() => events.Add("open");
        public override void close() => events.Add("close");
        public override void startDocument(int properties) => events.Add("doc");
        public override void endDocument() => events.Add("/doc");

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // Attributes are written as display name "=" value, joined by single spaces in map
            // order.
            string atts = string.Join(" ", attributes.Select(a => a.getNodeName().getDisplayName() + "=" + a.getValue()));
            string ns = string.Join(" ", namespaces.Select(b => b.getPrefix() + ":" + b.getNamespaceUri()));
            // Format is "<name [attributes] {prefix:uri ...}"; an element with neither attributes
            // nor namespaces gives "<name [] {}".
            events.Add("<" + elemName.getDisplayName() + " [" + atts + "] {" + ns + "}");
        }

        public override void endElement() => events.Add("</>");
        /// <summary>
        /// Text flagged with SEPARATOR is written as "sep", so separator text is distinguishable
        /// from ordinary content.
        /// </summary>
        public override void characters(UnicodeString chars, Location locationId, int properties) => events.Add((ReceiverOption.contains(properties, ReceiverOption.SEPARATOR) ? "sep " : "text ") + chars);
        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) => events.Add("pi " + target);
        public override void comment(UnicodeString chars, Location locationId, int properties) => events.Add("comment " + chars);
        /// <summary>
        /// Only the item's string value is written, so items of different types with equal string
        /// values look the same.
        /// </summary>
        public override void append(Item item, Location locationId, int copyNamespaces) => events.Add("item " + item.getStringValue());
    }
}
