using System;
using Saxon.Hej.@event;
using System.Linq;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Base receiver whose event methods do nothing, so a subclass overrides only the events it
    /// cares about. It also keeps the pipeline configuration and system ID, so it can be handed
    /// over wherever a transformation Result is expected.
    /// </summary>
    public abstract class AbstractReceiver : Hej.@event.Receiver, Ejavax.xml.transform.Result
    {
        /*@NotNull*/
        private Hej.@event.PipelineConfiguration pipe;
        /*@Nullable*/
        private string systemId;

        /**
         * Handle a string of character content.
         *
         * @param chars      The content
         * @param locationId null if there is no location information
         * @param properties Bit fields holding special properties of this content; the definitions of these
         *                   bits are in the class {@link ReceiverOption}. Using this as a little extra information can
         *                   improve efficiency, but the Receiver must not rely on the correctness of the information.
         * @throws Hej.trans.XPathException for any failure
         */
        public virtual void characters(Hej.str.UnicodeString chars, Hej.s9api.Location locationId, int properties)
        {
        }

        /**
         * Notify the end of the event stream
         */
        public virtual void close()
        {
        }

        /**
         * Notify a comment.
         *
         * @param content    The content of the comment.
         * @param locationId null if there is no location information
         * @param properties Bit fields holding special properties of this content; the definitions of these
         *                   bits are in the class {@link ReceiverOption}. Using this as a little extra information can
         *                   improve efficiency, but the Receiver must not rely on the correctness of the information.
         * @throws Hej.trans.XPathException for any failure
         */
        public void comment(Hej.str.UnicodeString content, Hej.s9api.Location locationId, int properties)
        {
        }

        /**
         * Notify the end of a document node
         */
        public void endDocument()
        {
        }

        /**
         * Notify the end of an element. The receiver must maintain a stack if it needs to know which
         * element is ending.
         */
        public virtual void endElement()
        {
        }

        /**
         * Get the Configuration
         *
         * @return the Configuration
         */
        public Hej.Configuration getConfiguration()
        {
            // Throws if setPipelineConfiguration has not been called first, because pipe is only
            // ever assigned there.
            return pipe.getConfiguration();
        }

        /**
         * Get the associated PipelineConfiguration
         *
         * @return the pipeline configuration
         */
        public Hej.@event.PipelineConfiguration getPipelineConfiguration()
        {
            // Returns null until setPipelineConfiguration has been called.
            return pipe;
        }

        /**
         * Notify the start of the event stream.
         */
        public void open()
        {
        }

        /**
         * Notify a processing instruction.
         *
         * @param name
         * @param data       The data content of the processing instruction
         * @param locationId null if there is no location information
         * @param properties Bit fields holding special properties of this content; the definitions of these
         *                   bits are in the class {@link ReceiverOption}. Using this as a little extra information can
         *                   improve efficiency, but the Receiver must not rely on the correctness of the information.
         * @throws Hej.trans.XPathException for any failure
         */
        public void processingInstruction(/*@NotNull*/ string name,
            /*@NotNull*/ Hej.str.UnicodeString data, Hej.s9api.Location locationId, int properties)
        {
        }

        /**
         * Set the pipeline configuration.
         *
         * @param pipe the pipeline configuration object
         */
        public void setPipelineConfiguration(Hej.@event.PipelineConfiguration config)
        {
            // This is the only assignment to pipe, so it must happen before getConfiguration is
            // used.
            this.pipe = config;
        }

        /**
         * Set the system Id of the document being read or written.
         * @param systemId the System ID
         */
        public void setSystemId(string systemId)
        {
            // The value is only stored and returned by getSystemId; nothing in this class reads it
            // otherwise.
            this.systemId = systemId;
        }

        /**
         * Notify an unparsed entity URI.
         *
         * @param name     The name of the unparsed entity
         * @param systemID The system ID of the unparsed entity
         * @param publicID The public ID of the unparsed entity
         * @throws Hej.trans.XPathException for any failure
         */
        public void setUnparsedEntity(/*@NotNull*/ string name, string systemID, string publicID)
        {
        }

        /**
         * Notify the start of a document node
         *
         * @param properties Bit fields holding properties of the document being written; the definitions of these
         *                   bits are in the class {@link ReceiverOption}. Using this as a little extra information can
         *                   improve efficiency, but the Receiver must not rely on the correctness of the information.
         * @throws Hej.trans.XPathException for any failure
         */
        public void startDocument(int properties)
        {
        }

        /**
         * Notify the start of an element.
         *
         * @param nameCode   the name of the element.
         * @param typeCode   Integer code identifying the type of the element. This is used only when
         *                   generating event streams for use as input to a typed XSLT transformation. Untyped
         *                   elements always use the code UntypedType.XDT_UNTYPED.
         * @param properties bit-significant properties of the element node. If there are no revelant
         *                   properties, set the value to zero.
         * @param attributes the attributes of this element
         * @param namespaces the in-scope namespaces of this element: generally this is all the in-scope
         *                   namespaces, without relying on inheritance from parent nodes. May be set to null if
         *                   the namespaces have already been reported.
         * @param location   an object providing information about the module, line, and column where the
         *                   node originated
         * @throws Hej.trans.XPathException for any failure
         */
        public virtual void startElement(/*@NotNull*/ Hej.om.NodeName nameCode, /*@NotNull*/ Hej.type.SchemaType typeCode,
            /*@NotNull*/ Hej.om.AttributeMap attributes, /*@NotNull*/ Hej.om.NamespaceMap namespaces, Hej.s9api.Location location, int properties)
        {
        }

 
        /*@Nullable*/
        public string getSystemId()
        {
            // Null unless setSystemId has been called.
            return systemId;
        }

        /**
         * Ask whether this Receiver (or the downstream pipeline) makes any use of the type annotations
         * supplied on element and attribute events.
         *
         * @return true if the Receiver makes any use of this information. If false, the caller
         * may supply untyped nodes instead of supplying the type annotation
         */
        public virtual bool usesTypeAnnotations()
        {
            // Returning false lets an upstream sender pass untyped nodes instead of computing type
            // annotations. A subclass that reads annotations must override this.
            return false;
        }

        /// <summary>
        /// Appending arbitrary items is not supported by default. A subclass that overrides this
        /// should also make handlesAppend return true.
        /// </summary>
        public virtual void append(Hej.om.Item item, Hej.s9api.Location locationId, int properties)
        {
            // This throw is what a caller meets unless the subclass overrides append.
            throw new Ejava.lang.UnsupportedOperationException();
        }

        public virtual void append(Hej.om.Item item)
        {
            // The single-argument form supplies no location and the ALL_NAMESPACES option, then
            // delegates to the three-argument overload. A subclass therefore only needs to
            // override that overload.
            append(item, Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        /// <summary>
        /// Stays false while append throws, so callers can check this before sending items.
        /// </summary>
        public virtual bool handlesAppend()
        {
            return false;
        }


    }
}
