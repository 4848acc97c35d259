/*
 * Sits in front of a WatchManager and holds back each start-element event until the next event
 * arrives, so that it can set the HAS_CHILDREN option on elements that have content. Only one
 * event is held at a time, and every other event releases it first.
 */
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream
{
    public class ContentDetector : ProxyReceiver
    {

        /// <summary>
        /// The start tag not yet passed on, or null when nothing is waiting.
        /// </summary>
        private Event.StartElement pendingEvent = null;

        public ContentDetector(WatchManager nextReceiver) 
            : base(nextReceiver)
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // A new start tag means the waiting element has a child, so that element is released
            // as non-empty before this one is held.
            flush(true);
            pendingEvent = new Event.StartElement(
                    elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            // An end tag straight after a start tag means the element is empty: for <a/>, the
            // start is replayed without HAS_CHILDREN, then the end is sent.
            flush(false);
            nextReceiver.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            flush(true);
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            flush(true);
            nextReceiver.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            flush(true);
            nextReceiver.comment(chars, locationId, properties);
        }

        /// <summary>
        /// Replays the held start tag with its own options, adding HAS_CHILDREN when nonEmpty is
        /// true; for &lt;a&gt;x&lt;/a&gt;, the character event sets the flag.
        /// </summary>
        private void flush(bool nonEmpty)
        {
            if (pendingEvent != null)
            {
                int props = pendingEvent.getProperties();
                if (nonEmpty)
                {
                    props |= ReceiverOption.HAS_CHILDREN;
                }
                pendingEvent.replay(nextReceiver, props);
                pendingEvent = null;
            }
        }
    }
}
