using System;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.s9api;

using NamespaceMap = Saxon.Hej.om.NamespaceMap;
using NodeName = Saxon.Hej.om.NodeName;
using UnicodeString = Saxon.Hej.str.UnicodeString;

namespace Saxon.Eej.ee.validate
{
    /**
     * A Receiver that catches all XPathExceptions and passes them to an ErrorReporter.
     * This Receiver is used only used in the context where a call on a Validation
     * function is wrapped to convert all errors (validation errors and dynamic errors)
     * into XmlProcessingExceptions.
     */

    public class CatchingReceiver : ProxyReceiver
    {

        private readonly ErrorReporter listener;
        /// <summary>
        /// After the first caught error, every later event is dropped without notice. Only one
        /// error is ever reported, and the stream below may be left part-written.
        /// </summary>
        private bool failed = false;

        public CatchingReceiver(Receiver next, ErrorReporter listener) : base(next)
        {
            this.listener = listener;
        }

        /**
         * Start of event stream
         */

        public override void open()
        {
            // All overrides follow the same pattern. They forward the event, turn an
            // XPathException into a reported XmlProcessingException, and switch into the failed
            // state.
            if (!failed)
            {
                try
                {
                    base.open();
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify the end of the event stream
         */

        public override void close()
        {
            if (!failed)
            {
                try
                {
                    base.close();
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Start of a document node with a given base URI.
         */

        public override void startDocument(int properties)
        {
            if (!failed)
            {
                try
                {
                    base.startDocument(properties);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify the end of a document node
         */

        public override void endDocument()
        {
            if (!failed)
            {
                try
                {
                    base.endDocument();
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify the start of an element, supplying all attributes, namespaces, and other information
         * relevant to the event.
         */
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                         NamespaceMap namespaces, Location location, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.startElement(elemName, type, attributes, namespaces, location, properties);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify the end of an element
         */

        public override void endElement()
        {
            if (!failed)
            {
                try
                {
                    base.endElement();
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify character data. Note that some receivers may require the character data to be
         * sent in a single event, but in general this is not a requirement.
         *
         * @param chars      The characters
         * @param locationId Location of the character data in the source document
         * @param properties Additional information about the text node.
         */
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.characters(chars, locationId, properties);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Notify a processing instruction.
         *
         * @param target     The PI target name
         * @param data       The data portion of the processing instruction
         * @param locationId The location of the instruction in the source, if known
         * @param properties Additional information about the PI node.
         */
        public override void processingInstruction(String target, UnicodeString data, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.processingInstruction(target, data, locationId, properties);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }



        /**
         * Notify a comment.
         *
         * @param chars      The content of the comment
         * @param locationId The location of the comment in the source document, if known. May be null.
         * @param properties Additional information about the comment.
         */
        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.comment(chars, locationId, properties);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }

        }

        /**
         * Append an arbitrary item (node or atomic value) to the output
         *
         * @param item      the item to be appended
         * @param locationId the location of the calling instruction, for diagnostics. May be null
         */
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            // Other event types that are not overridden here go straight to the next receiver
            // without being caught.
            if (!failed)
            {
                try
                {
                    base.append(item, locationId, copyNamespaces);
                }
                catch (XPathException err)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(err));
                }
            }
        }

    }
}
