namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A bridge from a sequence of items to a receiver that builds trees: events pass through
    /// unchanged (a document nested in another contributes only its content), and an appended
    /// atomic value becomes text, separated by a space from an atomic value just before it. Other
    /// appended items are passed on to the next receiver.
    /// </summary>
    public class TreeReceiver : SequenceReceiver
    {
        /// <summary>
        /// The next receiver is fixed at construction.
        /// </summary>
        private Receiver nextReceiver;
        private int level = 0;

        /// <summary>
        /// The pipeline configuration comes from nextInChain, which must be non-null.
        /// </summary>
        public TreeReceiver(Receiver nextInChain) : base(nextInChain.getPipelineConfiguration())
        {
            nextReceiver = nextInChain;
            previousAtomic = false;
        }

        public Receiver getNextReceiver() => nextReceiver;

        public override void setSystemId(string systemId)
        {
            // A null ID is ignored, so a known system ID is never cleared. Equals compares values,
            // so a repeated ID is not forwarded.
            if (systemId != null && !systemId.Equals(this.systemId))
            {
                this.systemId = systemId;
                nextReceiver.setSystemId(systemId);
            }
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            // Whenever this configuration changes it is forwarded, without first checking what the
            // next receiver holds.
            if (pipelineConfiguration != pipe)
            {
                pipelineConfiguration = pipe;
                nextReceiver.setPipelineConfiguration(pipe);
            }
        }

        public override void open()
        {
            nextReceiver.open();
            previousAtomic = false;
        }

        public override void close()
        {
            nextReceiver.close();
            previousAtomic = false;
        }

        public override void startDocument(int properties)
        {
            // Only the outermost document is forwarded. For example: start document 0→1 (sent),
            // nested start 1→2 (dropped), nested end 2→1 (dropped), end 1→0 (sent).
            if (level++ == 0)
            {
                nextReceiver.startDocument(properties);
            }
            // Every non-atomic event clears the flag, so a space only falls between atomic values
            // appended back to back.
            previousAtomic = false;
        }

        public override void endDocument()
        {
            if (--level == 0)
            {
                nextReceiver.endDocument();
            }
            previousAtomic = false;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // Elements are always forwarded but counted, so a document started inside an element
            // passes on only its content.
            level++;
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            previousAtomic = false;
        }

        public override void endElement()
        {
            level--;
            nextReceiver.endElement();
            previousAtomic = false;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Empty text is dropped, but it still clears the flag. For example, atomic 1, empty
            // text, atomic 2 gives "1", "2" with no space.
            if (chars.length() > 0)
            {
                nextReceiver.characters(chars, locationId, properties);
            }
            previousAtomic = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            nextReceiver.processingInstruction(target, data, locationId, properties);
            previousAtomic = false;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.comment(chars, locationId, properties);
            previousAtomic = false;
        }

        public override void setUnparsedEntity(string name, string uri, string publicId)
        {
            nextReceiver.setUnparsedEntity(name, uri, publicId);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            // Appending 1 and then 2 gives "1", " " (SEPARATOR), "2".
            if (item is AtomicValue av)
            {
                if (previousAtomic)
                {
                    nextReceiver.characters(StringConstants.SINGLE_SPACE, locationId, ReceiverOption.SEPARATOR);
                }
                nextReceiver.characters(av.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
            else
            {
                // Nodes and other items are not copied here. They go to the next receiver's
                // append, which must handle them.
                nextReceiver.append(item, locationId, copyNamespaces);
                previousAtomic = false;
            }
        }

        public override bool usesTypeAnnotations() => nextReceiver.usesTypeAnnotations();
    }
}
