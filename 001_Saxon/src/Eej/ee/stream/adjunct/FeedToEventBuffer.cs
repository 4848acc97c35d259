/*
 * Records each outputter event it receives as an OutputterEvent in a list instead of forwarding
 * it, so the events can later be replayed to another outputter by calling replay. close adds no
 * event. A failure reported to this feed is also passed on to the agglomerator feed. Once the feed
 * has failed, replay emits nothing.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FeedToEventBuffer: ItemFeed
    {
        private readonly ItemFeed agglomerator;
        /// <summary>
        /// Starts as an empty list held by this feed. setBuffer replaces it, so events recorded
        /// after that call go to the caller's list, while earlier events stay in the old list.
        /// </summary>
        private IList<OutputterEvent> buffer = new List<OutputterEvent>();

        public FeedToEventBuffer(Outputter next, ItemFeed agglomerator, XPathContext context): base(next, context, true)
        {
            this.agglomerator = agglomerator;
        }

        public void setBuffer(IList<OutputterEvent> buffer)
        {
            this.buffer = buffer;
        }

        public override void startDocument(int properties)
        {
            buffer.Add(new OutputterEvent.StartDocument(properties));
        }

        public override void endDocument()
        {
            buffer.Add(new OutputterEvent.EndDocument());
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.StartElement(elemName, typeCode, location, properties));
        }

        /// <summary>
        /// The combined call is flattened into the same sequence the separate calls would produce:
        /// a start-element event, one attribute event per attribute, one namespace event per
        /// binding, then a start-content event. Each namespace event carries the element's
        /// properties value. On replay the element therefore comes out in this split form.
        /// </summary>
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.StartElement(elemName, type, location, properties));
            foreach (AttributeInfo att in attributes)
            {
                buffer.Add(
                        new OutputterEvent.Attribute(
                                att.getNodeName(),
                                att.getType(),
                                att.getValue(),
                                att.getLocation(),
                                att.getProperties()
                        )
                );
            }

            foreach (NamespaceBinding ns in namespaces)
            {
                buffer.Add(
                        new OutputterEvent.Namespace(
                                ns.getPrefix(),
                                ns.getNamespaceUri(),
                                properties
                        )
                );
            }
            buffer.Add(new OutputterEvent.StartContent());
        }

        public override void attribute(NodeName name, SimpleType type, string value, Location location, int properties)
        {
            // value is already a string, so ToString gives the same text.
            buffer.Add(new OutputterEvent.Attribute(name, type, value.ToString(), location, properties));
        }

        public override void @namespace(string prefix, NamespaceUri uri, int properties)
        {
            buffer.Add(new OutputterEvent.Namespace(prefix, uri, properties));
        }

        public override void startContent()
        {
            buffer.Add(new OutputterEvent.StartContent());
        }

        public override void endElement()
        {
            buffer.Add(new OutputterEvent.EndElement());
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.Text(chars, location, properties));
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.ProcessingInstruction(name, data, location, properties));
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.Comment(content, location, properties));
        }

        public override void append(Item item)
        {
            buffer.Add(new OutputterEvent.Append(item, Loc.NONE, 0));
        }

        /// <summary>
        /// Empty, so closing records no event and the buffer is kept as it is until replay.
        /// </summary>
        public override void close()
        {
        }

        public void replay(Outputter @out)
        {
            // After a failure the whole buffer is withheld. Nothing is replayed, not even events
            // recorded before the failure happened.
            if (!hasFailed())
            {
                foreach (OutputterEvent ev in buffer)
                {
                    ev.replay(@out);
                }
            }
        }

        public override void setHasFailed()
        {
            base.setHasFailed();
            // Marks the agglomerator as failed as well, so the failure is visible there too.
            agglomerator.setHasFailed();
        }
    }
}
