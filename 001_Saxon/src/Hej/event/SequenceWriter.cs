namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// A receiver that delivers each item of the sequence it receives to write(). Items arrive
    /// either by append, or as events describing a parentless node, which is built as a tree (with
    /// the tree model set, else the controller's) and written once complete.
    /// </summary>
    public abstract class SequenceWriter : SequenceReceiver
    {
        /// <summary>
        /// When this is null, startTree falls back to the controller's model, then to TINY_TREE.
        /// </summary>
        private TreeModel treeModel;
        private Builder builder;
        /// <summary>
        /// This is the depth of open document and element events. Zero means we are between items.
        /// </summary>
        private int level = 0;

        protected SequenceWriter(PipelineConfiguration pipe) : base(pipe)
        {
        }

        /// <summary>Deliver one item of the sequence.</summary>
        public abstract void write(Item item);

        public void setTreeModel(TreeModel treeModel)
        {
            this.treeModel = treeModel;
        }

        private void startTree()
        {
            // The controller may be null, so the chain ends at TINY_TREE.
            TreeModel model = treeModel ?? getPipelineConfiguration().getController()?.getModel() ?? TreeModel.TINY_TREE;
            builder = model.makeBuilder(getPipelineConfiguration());
            builder.setSystemId(getSystemId());
            // Each item gets a fresh builder, so each written node is a separate tree.
            builder.open();
        }

        private void endTree()
        {
            // The builder is closed before the root is taken, so the tree is complete. It is then
            // cleared, so the next top-level event starts a new tree.
            builder.close();
            NodeInfo root = builder.getCurrentRoot();
            builder = null;
            write(root);
        }

        public override void startDocument(int properties)
        {
            // Only the outermost start opens a tree. For example: start document 0→1 (tree
            // opened), start element 1→2, end element 2→1, end document 1→0 (root written).
            if (level++ == 0)
            {
                startTree();
            }
            builder.startDocument(properties);
        }

        public override void endDocument()
        {
            // This must follow a matching start; otherwise builder is null.
            builder.endDocument();
            if (--level == 0)
            {
                endTree();
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            if (level++ == 0)
            {
                startTree();
            }
            builder.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            builder.endElement();
            if (--level == 0)
            {
                endTree();
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Top-level text becomes a parentless text node written as one item. Two such calls
            // give two items.
            if (level == 0)
            {
                startTree();
                builder.characters(chars, locationId, properties);
                endTree();
            }
            else
            {
                builder.characters(chars, locationId, properties);
            }
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (level == 0)
            {
                startTree();
                builder.comment(chars, locationId, properties);
                endTree();
            }
            else
            {
                builder.comment(chars, locationId, properties);
            }
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (level == 0)
            {
                startTree();
                builder.processingInstruction(target, data, locationId, properties);
                endTree();
            }
            else
            {
                builder.processingInstruction(target, data, locationId, properties);
            }
        }

        /// <summary>An item appended at the top level is written; inside a node under construction it goes to the builder.</summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            // A top-level item is written as it is, not copied into a tree.
            if (level == 0)
            {
                write(item);
            }
            else
            {
                builder.append(item, locationId, copyNamespaces);
            }
        }

        /// <summary>
        /// There is nothing to flush, because each completed item has already been written.
        /// </summary>
        public override void close()
        {
        }

        public override bool usesTypeAnnotations() => true;
    }
}
