namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// The document node of a linked tree, and the tree's information as a whole. A tree built without
    /// a document node hangs from an imaginary one, which is not seen as its element's parent.
    /// </summary>
    public sealed class DocumentImpl : ParentNodeImpl, TreeInfo, MutableDocumentInfo
    {
        private readonly Configuration config;
        /// <summary>
        /// Taken when the document is built. It orders nodes of different trees and appears in
        /// generated ids.
        /// </summary>
        private readonly long documentNumber = GenericTreeInfo.allocateDocumentNumber();
        private readonly bool imaginary;
        private string systemId;
        private string baseURI;
        private Durability durability = Durability.LASTING;
        private Dictionary<string, string[]> entities;
        private Dictionary<string, object> userData;
        private Dictionary<string, NodeInfo> idTable;
        // the IDs that are the typed content of an element rather than an attribute value
        private HashSet<string> contentIds;

        public DocumentImpl(Configuration config, bool imaginary)
        {
            this.config = config;
            this.imaginary = imaginary;
        }

        /// <summary>True if this node is only the holder of a tree that has no document node.</summary>
        public bool isImaginary() => imaginary;

        public override int getNodeKind() => Type.DOCUMENT;

        public override SchemaType getSchemaType() => Untyped.INSTANCE;

        public override TreeInfo getTreeInfo() => this;

        public override Configuration getConfiguration() => config;

        /// <summary>
        /// For a tree without a document node, the root is the element held as the first child.
        /// </summary>
        public NodeInfo getRootNode() => imaginary ? getChildAt(0) : this;

        /// <summary>The outermost element, or null.</summary>
        public ElementImpl getDocumentElement()
        {
            // Leading comments, processing instructions and text are skipped.
            for (int i = 0; i < getNumberOfChildren(); i++)
            {
                if (getChildAt(i) is ElementImpl e)
                {
                    return e;
                }
            }
            return null;
        }

        public long getDocumentNumber() => documentNumber;

        public bool isMutable() => true;

        /// <summary>Number the nodes again in document order, after the tree has changed.</summary>
        internal void renumber()
        {
            int next = 0;
            void visit(NodeImpl node)
            {
                // Numbers are given in preorder from 0, with the document first. Attributes are
                // not children and so get no number of their own.
                node.sequence = next++;
                if (node is ParentNodeImpl p)
                {
                    for (int i = 0; i < p.getNumberOfChildren(); i++)
                    {
                        visit(p.getChildAt(i));
                    }
                }
            }
            visit(this);
            // Clearing idTable is enough, because selectID rebuilds contentIds together with it.
            idTable = null;
        }

        public void resetIndexes()
        {
            idTable = null;
            contentIds = null;
        }

        public Durability getDurability() => durability;

        public void setDurability(Durability durability)
        {
            this.durability = durability;
        }

        public bool isTyped()
        {
            // True as soon as any element is not untyped or any attribute has a type other than
            // untypedAtomic. An attribute with no type counts as untyped.
            SequenceIterator elements = iterateDescendantAxis(null);
            for (Item item; (item = elements.next()) != null;)
            {
                if (item is ElementImpl e)
                {
                    if (e.getSchemaType() != Untyped.INSTANCE)
                    {
                        return true;
                    }
                    foreach (AttributeInfo att in e.attributes())
                    {
                        if (att.getType() != null && att.getType() != BuiltInAtomicType.UNTYPED_ATOMIC)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override string getSystemId() => systemId;

        public override void setSystemId(string uri)
        {
            systemId = uri;
        }

        /// <summary>
        /// With no base URI set, the system ID serves as the base.
        /// </summary>
        public override string getBaseURI() => baseURI ?? systemId;

        public void setBaseURI(string uri)
        {
            baseURI = uri;
        }

        public override int getLineNumber() => -1;

        public override int getColumnNumber() => -1;

        /// <summary>
        /// The element with an attribute of type ID (or an xml:id attribute) with the given value;
        /// with getParent, the parent of an element whose own typed content is the ID.
        /// </summary>
        public NodeInfo selectID(string id, bool getParent)
        {
            // Built on the first lookup and reused until renumber or resetIndexes clears it.
            if (idTable == null)
            {
                idTable = new Dictionary<string, NodeInfo>();
                contentIds = new HashSet<string>();
                SequenceIterator elements = iterateDescendantAxis(null);
                for (Item item; (item = elements.next()) != null;)
                {
                    if (item is ElementImpl e)
                    {
                        SequenceIterator atts = e.iterateAttributeAxis(null);
                        for (Item a; (a = atts.next()) != null;)
                        {
                            if (((AttributeImpl)a).isId())
                            {
                                // Values are trimmed. Where two elements share an ID, the first in
                                // document order keeps it.
                                idTable.TryAdd(a.getUnicodeStringValue().ToString().Trim(), e);
                            }
                        }
                        if (e.getSchemaType().isIdType())
                        {
                            string value = e.getUnicodeStringValue().ToString().Trim();
                            // An element's content ID is recorded as such only if no earlier node
                            // already holds that value.
                            if (idTable.TryAdd(value, e))
                            {
                                contentIds.Add(value);
                            }
                        }
                    }
                }
            }
            // The id is looked up as given, without trimming.
            if (!idTable.TryGetValue(id, out NodeInfo node))
            {
                return null;
            }
            // The parent is returned only when the element's own content is the ID and its parent
            // is an element. Otherwise the element itself is returned.
            return getParent && contentIds.Contains(id) && node.getParent() is ElementImpl p ? p : node;
        }

        public void setUnparsedEntity(string name, string systemId, string publicId)
        {
            entities ??= new Dictionary<string, string[]>();
            // The first declaration of a name wins. The array holds the system ID, then the public
            // ID.
            entities.TryAdd(name, new string[] { systemId, publicId });
        }

        public IEnumerator<string> getUnparsedEntityNames() => (entities?.Keys ?? (IEnumerable<string>)new string[0]).GetEnumerator();

        public string[] getUnparsedEntity(string name) => entities != null && entities.TryGetValue(name, out string[] e) ? e : null;

        public void setUserData(string key, object value)
        {
            userData ??= new Dictionary<string, object>();
            // A null value removes the key instead of storing null.
            if (value == null)
            {
                userData.Remove(key);
            }
            else
            {
                userData[key] = value;
            }
        }

        public object getUserData(string key) => userData != null && userData.TryGetValue(key, out object v) ? v : null;
    }
}
