using System;
using System.Xml;

namespace Saxon.Impl.Dom {

    public class DomBuilder : Saxon.Hej.@event.Receiver, Ejavax.xml.transform.Result
    {
        private Saxon.Hej.@event.PipelineConfiguration pipe;

        private string _systemId;
        private XmlNode _currentNode;
        private XmlDocument _document;

        public void setPipelineConfiguration(Saxon.Hej.@event.PipelineConfiguration pipe)
        {
            this.pipe = pipe;
        }

        public Saxon.Hej.@event.PipelineConfiguration getPipelineConfiguration()
        {
            return pipe;
        }

        public Saxon.Hej.Configuration getConfiguration()
        {
            return pipe.getConfiguration();
        }

        public string getSystemId()
        {
            return _systemId;
        }
        public void setSystemId(string systemId)
        {
            _systemId = systemId;
        }

        /**
    * Start of event stream
    */

        public void open()
        {
            // no-op
        }


        /**
         * End of event stream
         */

        public void close()
        {
            // no-op
        }


        /**
         * Notify the start of a document node
         */

        public void startDocument(int properties)
        {
            // A document supplied through setAttachmentPoint is kept. A new one is created only
            // when none exists.
            if (_document == null)
            {
                _document = new XmlDocument();
                _currentNode = _document;
            }
        }


        /**
         * Notify the end of a document node
         */

        public void endDocument()
        {
            // no-op
        }


        /**
         * Notify the start of an element
         * @param elemName   the name of the element
         * @param attributes The attributes of this element
         */

        public void startElement(Saxon.Hej.om.NodeName elemName, Saxon.Hej.type.SchemaType type,
                           Saxon.Hej.om.AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces,
                           Saxon.Hej.s9api.Location location, int properties)
        {
            // An event stream may start with an element and no startDocument, so the document is
            // created here as well.
            if (_document == null)
            {
                _document = new XmlDocument();
                _currentNode = _document;
            }

            String prefix = elemName.getPrefix();
            String localName = elemName.getLocalPart();
            String uri = elemName.getURI();

            try
            {
                XmlElement element = _document.CreateElement(prefix, localName, uri);

                _currentNode.AppendChild(element);
                _currentNode = element;

                foreach (Saxon.Hej.om.NamespaceBinding nsBinding in namespaces)
                {
                    String nsPrefix = nsBinding.getPrefix();
                    String nsuri = nsBinding.getNamespaceUri().ToString();
                    // The xml prefix is bound implicitly, so no declaration attribute is made for
                    // it.
                    if (nsuri.Equals("http://www.w3.org/XML/1998/namespace"))
                    {
                        continue;
                    }
                    if (nsPrefix.Length == 0)
                    {
                        element.SetAttribute("xmlns", nsuri);
                    }
                    else
                    {
                        // A prefixed declaration must sit in the xmlns namespace URI, because the
                        // DOM rejects the xmlns prefix with any other URI.
                        XmlAttribute attribute = _document.CreateAttribute("xmlns", nsPrefix, "http://www.w3.org/2000/xmlns/");
                        attribute.InnerText = nsuri;
                        element.Attributes.Append(attribute);
                    }
                }

                foreach (Saxon.Hej.om.AttributeInfo attribute in attributes)
                {
                    Saxon.Hej.om.NodeName attrName = attribute.getNodeName();

                    XmlAttribute attr = _document.CreateAttribute(attrName.getPrefix(), attrName.getLocalPart(), attrName.getURI());
                    attr.Value = attribute.getValue();
                    element.Attributes.Append(attr);
                }
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify the end of an element
         */

        public void endElement()
        {
            // Separate characters events leave adjacent text nodes, and Normalize merges them
            // before the element is closed. The parent then becomes the insertion point again.
            _currentNode.Normalize();
            _currentNode = _currentNode.ParentNode;
        }


        /**
         * Notify character data
         * @param chars The characters
         */

        public void characters(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlText text = _document.CreateTextNode(chars.ToString());
                _currentNode.AppendChild(text);
            }
            catch (Exception err)
            {
                // The document node cannot hold text, so AppendChild fails at that level.
                // Whitespace there is dropped, and any other failure is rethrown.
                if (Saxon.Hej.value.Whitespace.isAllWhite(chars) && _currentNode == _document)
                {
                    // ignore whitespace outside the outermost element.
                    return;
                }
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify a processing instruction
         * @param target The PI target name
         * @param data The PI data
         */

        public void processingInstruction(String target, Saxon.Hej.str.UnicodeString data, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlProcessingInstruction pi = _document.CreateProcessingInstruction(target, data.ToString());
                _currentNode.AppendChild(pi);
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify a comment
         * @param chars The content of the comment
         */

        public void comment(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlComment comment = _document.CreateComment(chars.ToString());
                _currentNode.AppendChild(comment);
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }

        }


        /**
         * Ask whether this Receiver (or the downstream pipeline) makes any use of the type annotations
         * supplied on element and attribute events
         *
         * @return true if the Receiver makes any use of this information. If false, the caller
         *         may supply untyped nodes instead of supplying the type annotation
         */

        public bool usesTypeAnnotations()
        {
            return false;
        }


        /**
         * Notify an unparsed entity URI.
         * @param name The name of the unparsed entity
         * @param systemID The system identifier of the unparsed entity
         * @param publicID The public identifier of the unparsed entity
         */

        public void setUnparsedEntity(String name, String systemID, String publicID)
        {
            // currently ignored
        }

        /**
         * Specify a node to act as the attachment point for the document or element. New nodes
         * are created as children of this node.
         * @param attachmentPoint the node to which new nodes in the tree will be attached.
         */

        public void setAttachmentPoint(XmlNode attachmentPoint)
        {
            // Nodes are created by _document and appended under _currentNode, so both must belong
            // to the same document. For a node that is not a document, that document is its
            // OwnerDocument.
            _currentNode = attachmentPoint;
            if (attachmentPoint is XmlDocument)
            {
                _document = (XmlDocument)attachmentPoint;
            }
            else
            {
                _document = attachmentPoint.OwnerDocument;
            }
        }

        /**
     * Get the Document node that has been constructed using this TreeBuilder
     * @return the Document that has been built
     */

        public XmlDocument getDocumentNode()
        {
            // Null until startDocument, startElement or setAttachmentPoint has run.
            return _document;
        }


        public void append(Saxon.Hej.om.Item item, Saxon.Hej.s9api.Location locationId, int properties)
        {
            throw new Ejava.lang.UnsupportedOperationException();
        }

        public void append(Saxon.Hej.om.Item item)
        {
            // This always ends in UnsupportedOperationException, because the three-argument form
            // throws. handlesAppend returns false.
            append(item, Saxon.Hej.expr.parser.Loc.NONE, 524288);
        }

        public bool handlesAppend()
        {
            return false;
        }
    }

}
