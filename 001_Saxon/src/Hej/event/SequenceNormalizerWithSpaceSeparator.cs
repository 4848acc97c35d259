namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Turns the sequence it receives into one document, as serialization's sequence normalization does with a
    /// single space as item separator: adjacent atomic values become text separated by a space, a document node is
    /// replaced by its children, and an attribute, namespace or function item at the top level is an error (SENR0001).
    /// Content arriving outside any document is wrapped in one.
    /// </summary>
    public class SequenceNormalizerWithSpaceSeparator : ProxyReceiver
    {
        private int level;
        private bool implicitDocument;
        private bool previousAtomic;

        public SequenceNormalizerWithSpaceSeparator(Receiver next) : base(next)
        {
        }

        private void startContent()
        {
            if (level == 0)
            {
                base.startDocument(ReceiverOption.NONE);
                implicitDocument = true;
                level = 1;
            }
            previousAtomic = false;
        }

        public override void startDocument(int properties)
        {
            if (level++ == 0)
            {
                base.startDocument(properties);
            }
        }

        public override void endDocument()
        {
            if (--level == 0)
            {
                base.endDocument();
            }
        }

        public override void startElement(NodeName elemName, type.SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            startContent();
            level++;
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            level--;
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            startContent();
            base.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            startContent();
            base.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            startContent();
            base.comment(chars, locationId, properties);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is AtomicValue)
            {
                bool separate = previousAtomic;
                startContent();
                if (separate)
                {
                    base.characters(StringConstants.SINGLE_SPACE, locationId, ReceiverOption.NONE);
                }
                base.characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
            else if (item is NodeInfo node && node.getNodeKind() != Type.ATTRIBUTE && node.getNodeKind() != Type.NAMESPACE)
            {
                if (node.getNodeKind() == Type.DOCUMENT)
                {
                    foreach (NodeInfo child in node.children())
                    {
                        append(child, locationId, copyNamespaces);
                    }
                }
                else
                {
                    startContent();
                    node.copy(this, CopyOptions.ALL_NAMESPACES, locationId);
                }
                previousAtomic = false;
            }
            else
            {
                throw new XPathException("Cannot serialize " + Err.depictSequence(item) + " as part of a document", "SENR0001");
            }
        }

        public override void close()
        {
            if (implicitDocument && level == 1)
            {
                base.endDocument();
            }
            base.close();
        }
    }
}
