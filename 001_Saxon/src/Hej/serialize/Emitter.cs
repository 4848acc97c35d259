namespace Saxon.Hej.serialize
{
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.serialize.charcode;
    using Saxon.Hej.str;

    /// <summary>
    /// A Receiver at the end of a serialization pipeline, writing markup to a UnicodeWriter
    /// according to a set of output properties.
    /// </summary>
    public abstract class Emitter : SequenceReceiver
    {
        protected UnicodeWriter writer;
        protected Properties outputProperties = new Properties();
        protected CharacterSet characterSet;
        private bool mustClose;

        protected Emitter() : base(null)
        {
        }

        public virtual void setOutputProperties(Properties details)
        {
            outputProperties = details;
            string encoding = details.getProperty(SaxonOutputKeys.ENCODING);
            characterSet = CharacterSet.forEncoding(encoding ?? "UTF-8");
        }

        public void setUnicodeWriter(UnicodeWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>Says whether the writer is to be closed (rather than just flushed) by close().</summary>
        public void setMustClose(bool mustClose)
        {
            this.mustClose = mustClose;
        }

        public override void close()
        {
            if (writer != null)
            {
                if (mustClose)
                {
                    writer.close();
                }
                else
                {
                    writer.flush();
                }
            }
        }

        /// <summary>Atomic values are written as text, separated by the item-separator (by default a single space).</summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is NodeInfo node)
            {
                node.copy(this, ReceiverOption.contains(copyNamespaces, ReceiverOption.ALL_NAMESPACES) ? CopyOptions.ALL_NAMESPACES : 0, locationId);
            }
            else
            {
                if (previousAtomic)
                {
                    string separator = outputProperties.getProperty("item-separator");
                    characters(separator == null ? StringConstants.SINGLE_SPACE : StringView.of(separator), locationId, ReceiverOption.NONE);
                }
                characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
        }
    }
}
