namespace Saxon.Hej.@event
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Sequence normalization (Serialization 3.1, section 2) of the items and events it is sent: all
    /// become the content of one document node; arrays are flattened; a document node contributes
    /// its children; atomic values become text, separated by the item separator or, if there is
    /// none, adjacent atomic values by a space. Attribute and namespace nodes, maps and functions at
    /// the top level are SENR0001.
    /// </summary>
    public class SequenceNormalizer : ProxyReceiver
    {
        private readonly string separator;
        private int level;
        private bool first = true;

        /// <param name="separator">the item separator, or null for a space between adjacent atomic values only</param>
        public SequenceNormalizer(Receiver next, string separator) : base(next)
        {
            this.separator = separator;
        }

        public override void open()
        {
            nextReceiver.open();
            nextReceiver.startDocument(ReceiverOption.NONE);
        }

        public override void close()
        {
            nextReceiver.endDocument();
            nextReceiver.close();
        }

        /// <summary>At the top level, write the separator due before the next item.</summary>
        private void startItem(bool atomic, Location location)
        {
            if (level == 0)
            {
                if (separator != null ? !first : atomic && previousAtomic)
                {
                    nextReceiver.characters(StringView.of(separator ?? " "), location, ReceiverOption.NONE);
                }
                first = false;
                previousAtomic = atomic;
            }
        }

        public override void startDocument(int properties)
        {
            startItem(false, Loc.NONE);
            level++;
        }

        public override void endDocument()
        {
            level--;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            startItem(false, location);
            level++;
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            level--;
            nextReceiver.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            startItem(false, locationId);
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            startItem(false, locationId);
            nextReceiver.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            startItem(false, locationId);
            nextReceiver.comment(chars, locationId, properties);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is ArrayItem array)
            {
                foreach (GroundedValue member in array.members())
                {
                    foreach (Item it in member.asIterable())
                    {
                        append(it, locationId, copyNamespaces);
                    }
                }
            }
            else if (item is AtomicValue)
            {
                startItem(true, locationId);
                nextReceiver.characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
            }
            else if (item is NodeInfo node && (level > 0 || node.getNodeKind() != Type.ATTRIBUTE && node.getNodeKind() != Type.NAMESPACE))
            {
                node.copy(this, ReceiverOption.contains(copyNamespaces, ReceiverOption.ALL_NAMESPACES) ? CopyOptions.ALL_NAMESPACES : 0, locationId);
            }
            else
            {
                throw new XPathException("Cannot serialize " + Err.depict(item) + " outside an element", "SENR0001", locationId);
            }
        }

        public override bool handlesAppend() => true;
    }
}
