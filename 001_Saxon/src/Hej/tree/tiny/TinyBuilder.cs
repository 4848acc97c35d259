namespace Saxon.Hej.tree.tiny
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A builder that makes a <see cref="TinyTree"/> from the events it receives.</summary>
    public class TinyBuilder : Builder
    {
        private TinyTree tree;
        private Statistics statistics;
        private int currentDepth;
        private int nestedDocuments;
        // the node most recently added at each depth under the currently open parent, or -1
        private int[] previousAtDepth = new int[64];
        // the in-scope namespaces (an index in the tree) of the element open at each depth, or -1
        private int[] namespacesAtDepth = new int[64];
        /// <summary>
        /// This is -1 until the first end tag.
        /// </summary>
        private int lastCompletedElement = -1;

        public TinyBuilder(PipelineConfiguration pipe) : base(pipe)
        {
        }

        /// <summary>
        /// The statistics used to size the tree, which are updated with its size when it is closed; by
        /// default those of the configuration for temporary trees.
        /// </summary>
        public void setStatistics(Statistics statistics)
        {
            this.statistics = statistics;
        }

        /// <summary>The tree being built, or null before the first event.</summary>
        public TinyTree getTree() => tree;

        public override BuilderMonitor getBuilderMonitor() => new TinyBuilderMonitor(this);

        /// <summary>The element whose end tag came last, or null.</summary>
        public TinyNodeImpl getLastCompletedElement() => lastCompletedElement < 0 ? null : (TinyNodeImpl)tree.getNode(lastCompletedElement);

        public override void setSystemId(string systemId)
        {
            base.setSystemId(systemId);
            tree?.setSystemId(systemId);
        }

        public override void setBaseURI(string baseURI)
        {
            base.setBaseURI(baseURI);
            tree?.setBaseURI(baseURI);
        }

        public override void open()
        {
            ensureTree();
            base.open();
        }

        private void ensureTree()
        {
            if (tree == null)
            {
                // The default is applied only once, when the first tree is made, and it is kept
                // for close().
                statistics ??= config.getTreeStatistics().TEMPORARY_TREE_STATISTICS;
                tree = new TinyTree(config, statistics);
                tree.setSystemId(systemId);
                tree.setBaseURI(baseURI);
                tree.setDurability(durability);
                currentDepth = 0;
                // No node exists yet at the top level, so the first one has no sibling to link
                // from.
                previousAtDepth[0] = -1;
                started = true;
            }
        }

        /// <summary>Add a node at the current depth as the next sibling of the one before it.</summary>
        private int addNode(int kind, int alpha, int beta, int nameCode)
        {
            // The depth limit is short.MaxValue, which is 32767.
            if (currentDepth > short.MaxValue)
            {
                throw new XPathException("The tree is too deep: more than " + short.MaxValue + " levels");
            }
            int nr = tree.addNode(kind, currentDepth, alpha, beta, nameCode);
            int previous = previousAtDepth[currentDepth];
            // The previous sibling's next link is set to the new node. Nodes at depth 0 are
            // separate roots and are never linked to one another.
            if (previous >= 0 && currentDepth > 0)
            {
                tree.next[previous] = nr;
            }
            previousAtDepth[currentDepth] = nr;
            // If there are several top-level nodes, the last one added becomes the current root.
            if (currentDepth == 0)
            {
                currentRoot = tree.getNode(nr);
            }
            return nr;
        }

        private void push(int namespaces)
        {
            // Both arrays grow together, and each doubles, for example from 64 to 128, just before
            // the next depth would fall outside them.
            if (currentDepth + 1 == previousAtDepth.Length)
            {
                global::System.Array.Resize(ref previousAtDepth, previousAtDepth.Length * 2);
                global::System.Array.Resize(ref namespacesAtDepth, previousAtDepth.Length);
            }
            // The namespaces are recorded for the depth of the node being opened, before the depth
            // goes down a level.
            namespacesAtDepth[currentDepth] = namespaces;
            previousAtDepth[++currentDepth] = -1;
        }

        /// <summary>Close the open parent: its last child points back to it.</summary>
        private int pop()
        {
            int last = previousAtDepth[currentDepth];
            // The entry one level up is the node being closed, so that number is returned.
            int parent = previousAtDepth[--currentDepth];
            if (last >= 0)
            {
                // The last child's next link points back to its parent, so each sibling chain ends
                // at the parent rather than at -1.
                tree.next[last] = parent;
            }
            return parent;
        }

        public override void startDocument(int properties)
        {
            ensureTree();
            // A document inside content adds no node and no extra depth.
            if (currentDepth > 0)
            {
                // a document inside content contributes only its children
                nestedDocuments++;
                return;
            }
            addNode(Type.DOCUMENT, -1, -1, -1);
            push(-1);
        }

        public override void endDocument()
        {
            // This end matches a nested document, so there is nothing to pop.
            if (nestedDocuments > 0)
            {
                nestedDocuments--;
                return;
            }
            pop();
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
            Location location, int properties)
        {
            ensureTree();
            // These are the namespaces of the enclosing element, or -1 at the top level.
            int inherited = currentDepth > 0 ? namespacesAtDepth[currentDepth - 1] : -1;
            namespaces ??= NamespaceMap.emptyMap();
            // The parent's entry is reused when the maps are equal, so identical namespace maps
            // are not stored again.
            int ns = inherited >= 0 && namespaces.Equals(tree.namespaceMaps[inherited]) ? inherited : tree.addNamespaceMap(namespaces);
            int nr = addNode(Type.ELEMENT, -1, ns, tree.makeNameCode(elemName));
            tree.setTypeAnnotation(nr, type);
            if ((properties & ReceiverOption.NILLED_ELEMENT) != 0)
            {
                tree.setNilled(nr);
            }
            foreach (AttributeInfo att in attributes)
            {
                // Of the attribute properties, only defaulted, ID and IDREF are kept.
                tree.addAttribute(nr, tree.makeNameCode(att.getNodeName()), att.getType(), att.getValue(),
                    att.getProperties() & (ReceiverOption.DEFAULTED_VALUE | ReceiverOption.IS_ID | ReceiverOption.IS_IDREF));
            }
            push(ns);
        }

        public override void endElement()
        {
            // pop() returns the number of the element just closed.
            lastCompletedElement = pop();
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            string text = chars.ToString();
            // Empty text never makes a node.
            if (text.Length == 0)
            {
                return;
            }
            ensureTree();
            int previous = previousAtDepth[currentDepth];
            // Text is merged only into a text node that was the last node added at this depth. Its
            // characters are then the tail of charBuffer, so "ab" followed by "cd" gives one node
            // of length 4.
            if (previous >= 0 && previous == tree.numberOfNodes - 1 && tree.nodeKind[previous] == Type.TEXT)
            {
                tree.beta[previous] += text.Length;
                tree.charBuffer.Append(text);
                return;
            }
            int start = tree.charBuffer.Length;
            tree.charBuffer.Append(text);
            addNode(Type.TEXT, start, text.Length, -1);
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            ensureTree();
            string content = data.ToString();
            // Processing instructions share commentBuffer with comments. Alpha holds the start of
            // the content, and beta holds its length.
            int start = tree.commentBuffer.Length;
            tree.commentBuffer.Append(content);
            addNode(Type.PROCESSING_INSTRUCTION, start, content.Length, tree.makeNameCode(new NoNamespaceName(name)));
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            ensureTree();
            string text = content.ToString();
            int start = tree.commentBuffer.Length;
            tree.commentBuffer.Append(text);
            addNode(Type.COMMENT, start, text.Length, -1);
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            ensureTree();
            tree.setUnparsedEntity(name, systemID, publicID);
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
                // These kinds cannot stand alone in this tree.
                if (kind == Type.ATTRIBUTE || kind == Type.NAMESPACE)
                {
                    throw new IllegalArgumentException("A tiny tree cannot hold a parentless " + (kind == Type.ATTRIBUTE ? "attribute" : "namespace") + " node");
                }
                // Type annotations are always copied, and all in-scope namespaces are copied only
                // when ALL_NAMESPACES is set.
                node.copy(this, CopyOptions.TYPE_ANNOTATIONS | ((properties & ReceiverOption.ALL_NAMESPACES) != 0 ? CopyOptions.ALL_NAMESPACES : 0), location);
            }
            else
            {
                // An item that is not a node becomes text holding its string value. An empty value
                // adds nothing.
                characters(item.getUnicodeStringValue(), location, properties);
            }
        }

        public override void close()
        {
            // A builder that received no events leaves the statistics untouched.
            if (tree != null)
            {
                statistics.updateStatistics(tree);
            }
            base.close();
        }

        public override void reset()
        {
            base.reset();
            // With no tree, the next event starts a fresh one through ensureTree().
            tree = null;
            currentDepth = 0;
            nestedDocuments = 0;
            lastCompletedElement = -1;
        }
    }
}
