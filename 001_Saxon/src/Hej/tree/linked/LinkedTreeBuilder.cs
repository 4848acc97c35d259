namespace Saxon.Hej.tree.linked
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// A builder that makes a linked tree from the events it receives, using a <see cref="NodeFactory"/>
    /// (where one is set) to make the element and text nodes. Events that do not start with a document
    /// build a tree whose root is the first node received.
    /// </summary>
    public class LinkedTreeBuilder : Builder
    {
        private NodeFactory nodeFactory;
        private ParentNodeImpl currentNode;
        private DocumentImpl document;
        private int nextSequence;
        /// <summary>
        /// The number of document starts received inside content, so that the matching ends are
        /// ignored.
        /// </summary>
        private int nestedDocuments;

        public LinkedTreeBuilder(PipelineConfiguration pipe, Durability durability) : base(pipe)
        {
            this.durability = durability;
        }

        public void setNodeFactory(NodeFactory factory)
        {
            nodeFactory = factory;
        }

        public override void setSystemId(string systemId)
        {
            base.setSystemId(systemId);
            document?.setSystemId(systemId);
        }

        public override void setBaseURI(string baseURI)
        {
            base.setBaseURI(baseURI);
            document?.setBaseURI(baseURI);
        }

        private void makeDocument(bool imaginary)
        {
            document = new DocumentImpl(config, imaginary);
            document.setSystemId(systemId);
            document.setBaseURI(baseURI);
            document.setDurability(durability);
            currentNode = document;
            // The document keeps sequence 0, so its nodes start at 1.
            nextSequence = 1;
            started = true;
            // An imaginary document is never the root. The first node added becomes the root
            // instead.
            if (!imaginary)
            {
                currentRoot = document;
            }
        }

        /// <summary>The node that will be the parent of the next one, an imaginary document for a tree without document node.</summary>
        private ParentNodeImpl getCurrentParent()
        {
            // Content that arrives without startDocument creates an imaginary document to hold it.
            if (currentNode == null)
            {
                makeDocument(true);
            }
            return currentNode;
        }

        private void add(NodeImpl node)
        {
            ParentNodeImpl parent = getCurrentParent();
            node.sequence = nextSequence++;
            parent.addChild(node);
            currentRoot ??= node;
        }

        public override void startDocument(int properties)
        {
            if (currentNode != null)
            {
                // a document inside content contributes only its children
                nestedDocuments++;
                return;
            }
            makeDocument(false);
        }

        public override void endDocument()
        {
            if (nestedDocuments > 0)
            {
                nestedDocuments--;
                return;
            }
            // Any later content, or a new startDocument, then begins a fresh tree.
            currentNode = null;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
            Location location, int properties)
        {
            ParentNodeImpl parent = getCurrentParent();
            namespaces ??= NamespaceMap.emptyMap();
            // The number is taken before any children are added, so the element precedes its
            // descendants in document order.
            int seq = nextSequence++;
            ElementImpl element;
            if (nodeFactory != null)
            {
                element = nodeFactory.makeElementNode(parent, elemName, type, false, attributes, namespaces, pipe, location, seq);
            }
            else
            {
                element = new ElementImpl();
                element.setNamespaceMap(namespaces);
                element.initialise(elemName, type, attributes, parent, seq);
                // Line and column are kept only when line numbering is on. Otherwise they are -1.
                element.setLocation(location.getSystemId(), lineNumbering ? location.getLineNumber() : -1, lineNumbering ? location.getColumnNumber() : -1);
            }
            parent.addChild(element);
            currentRoot ??= element;
            currentNode = element;
        }

        public override void endElement()
        {
            currentNode = currentNode.rawParent;
            if (currentNode == document && document.isImaginary())
            {
                // The outermost element of a tree without a document node is closed. Dropping the
                // imaginary document lets the next top-level node start a new one.
                currentNode = null;
                document = null;
            }
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            // Empty text never makes a node.
            if (chars.length() == 0)
            {
                return;
            }
            ParentNodeImpl parent = getCurrentParent();
            // Adjacent text is merged into the previous text node, so no two text nodes are ever
            // siblings.
            if (parent.getChildAt(parent.getNumberOfChildren() - 1) is TextImpl last)
            {
                last.appendStringValue(chars);
                return;
            }
            TextImpl text = nodeFactory != null ? nodeFactory.makeTextNode(parent, chars) : new TextImpl(chars);
            // The node factory may return null to drop the text.
            if (text != null)
            {
                add(text);
            }
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            add(new ProcInstImpl(name, data));
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            add(new CommentImpl(content));
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            // Makes sure a document exists to hold the entity.
            getCurrentParent();
            document.setUnparsedEntity(name, systemID, publicID);
        }

        /// <summary>
        /// Add a copy of a node with its subtree (all its in-scope namespaces if the properties include
        /// ALL_NAMESPACES), or the string value of any other item as text.
        /// </summary>
        public override void append(Item item, Location location, int properties)
        {
            if (item is NodeInfo node)
            {
                int kind = node.getNodeKind();
                // These kinds have no place as children in the tree.
                if (kind == Type.ATTRIBUTE || kind == Type.NAMESPACE)
                {
                    throw new IllegalArgumentException("A linked tree cannot hold a parentless " + (kind == Type.ATTRIBUTE ? "attribute" : "namespace") + " node");
                }
                // Type annotations are always copied. All in-scope namespaces are copied only when
                // the properties ask for them.
                node.copy(this, CopyOptions.TYPE_ANNOTATIONS | ((properties & ReceiverOption.ALL_NAMESPACES) != 0 ? CopyOptions.ALL_NAMESPACES : 0), location);
            }
            else
            {
                // A non-node item becomes text and merges with any adjacent text.
                characters(item.getUnicodeStringValue(), location, properties);
            }
        }

        public override void reset()
        {
            base.reset();
            currentNode = null;
            document = null;
            nextSequence = 0;
            nestedDocuments = 0;
        }
    }
}
