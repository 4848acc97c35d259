namespace Saxon.Hej.tree.tiny
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// A tree held as parallel arrays indexed by node number, nodes numbered in document order. For
    /// each node: its kind, its depth, <c>next</c> (the next sibling, or for a last child a pointer
    /// back to the parent, recognisable as it is lower than the node's own number; -1 while unknown
    /// and for the root), its name code, and two values whose meaning depends on the kind: for text,
    /// comments and processing instructions the offset and length of the content in a character
    /// buffer; for elements the first attribute (or -1) and the index of the in-scope namespaces.
    /// Attributes are held in arrays of their own, those of one element adjacent. Node objects are
    /// made on demand.
    /// </summary>
    public sealed class TinyTree : TreeInfo
    {
        private readonly Configuration config;
        private readonly NamePool namePool;
        private readonly long documentNumber = GenericTreeInfo.allocateDocumentNumber();

        internal byte[] nodeKind;
        internal short[] depth;
        internal int[] next;
        internal int[] alpha;
        internal int[] beta;
        internal int[] nameCode;
        internal int numberOfNodes;
        private SchemaType[] typeArray;

        internal readonly System.Text.StringBuilder charBuffer;
        internal readonly System.Text.StringBuilder commentBuffer = new System.Text.StringBuilder();

        internal int[] attParent;
        internal int[] attCode;
        internal string[] attValue;
        private SimpleType[] attType;
        private int[] attProperties;
        internal int numberOfAttributes;

        internal NamespaceMap[] namespaceMaps;
        internal int numberOfNamespaceMaps;

        private readonly List<string> prefixes = new List<string> { "" };
        private readonly Dictionary<string, int> prefixNumbers = new Dictionary<string, int> { { "", 0 } };

        private string systemId;
        private string baseURI;
        private Durability durability = Durability.LASTING;
        private Dictionary<string, string[]> unparsedEntities;
        private Dictionary<string, object> userData;
        private Dictionary<string, int> idTable;

        public TinyTree(Configuration config, Statistics statistics)
        {
            this.config = config;
            namePool = config.getNamePool();
            int nodes = (int)statistics.getAverageNodes() + 1;
            nodeKind = new byte[nodes];
            depth = new short[nodes];
            next = new int[nodes];
            alpha = new int[nodes];
            beta = new int[nodes];
            nameCode = new int[nodes];
            int atts = (int)statistics.getAverageAttributes() + 1;
            attParent = new int[atts];
            attCode = new int[atts];
            attValue = new string[atts];
            namespaceMaps = new NamespaceMap[(int)statistics.getAverageNamespaces() + 1];
            charBuffer = new System.Text.StringBuilder((int)statistics.getAverageCharacters() + 1);
        }

        public Configuration getConfiguration() => config;

        public NamePool getNamePool() => namePool;

        /// <summary>Add a node after all those added so far, returning its number.</summary>
        public int addNode(int kind, int depth, int alpha, int beta, int nameCode)
        {
            int nr = numberOfNodes;
            if (nr == nodeKind.Length)
            {
                int size = nr * 2 + 16;
                global::System.Array.Resize(ref nodeKind, size);
                global::System.Array.Resize(ref this.depth, size);
                global::System.Array.Resize(ref next, size);
                global::System.Array.Resize(ref this.alpha, size);
                global::System.Array.Resize(ref this.beta, size);
                global::System.Array.Resize(ref this.nameCode, size);
                if (typeArray != null)
                {
                    global::System.Array.Resize(ref typeArray, size);
                }
            }
            nodeKind[nr] = (byte)kind;
            this.depth[nr] = (short)depth;
            next[nr] = -1;
            this.alpha[nr] = alpha;
            this.beta[nr] = beta;
            this.nameCode[nr] = nameCode;
            numberOfNodes = nr + 1;
            return nr;
        }

        /// <summary>Add an attribute of an element; the attributes of one element must be added together.</summary>
        public void addAttribute(int parent, int nameCode, SimpleType type, string value, int properties)
        {
            int n = numberOfAttributes;
            if (n == attParent.Length)
            {
                int size = n * 2 + 8;
                global::System.Array.Resize(ref attParent, size);
                global::System.Array.Resize(ref attCode, size);
                global::System.Array.Resize(ref attValue, size);
                if (attType != null)
                {
                    global::System.Array.Resize(ref attType, size);
                }
                if (attProperties != null)
                {
                    global::System.Array.Resize(ref attProperties, size);
                }
            }
            if (alpha[parent] < 0)
            {
                alpha[parent] = n;
            }
            attParent[n] = parent;
            attCode[n] = nameCode;
            attValue[n] = value;
            if (type != null && !BuiltInAtomicType.UNTYPED_ATOMIC.Equals(type))
            {
                if (attType == null)
                {
                    attType = new SimpleType[attParent.Length];
                }
                attType[n] = type;
            }
            if (properties != 0)
            {
                if (attProperties == null)
                {
                    attProperties = new int[attParent.Length];
                }
                attProperties[n] = properties;
            }
            numberOfAttributes = n + 1;
        }

        /// <summary>Add a set of in-scope namespaces, returning its index.</summary>
        public int addNamespaceMap(NamespaceMap map)
        {
            if (numberOfNamespaceMaps == namespaceMaps.Length)
            {
                global::System.Array.Resize(ref namespaceMaps, numberOfNamespaceMaps * 2 + 4);
            }
            namespaceMaps[numberOfNamespaceMaps] = map;
            return numberOfNamespaceMaps++;
        }

        /// <summary>Record the type annotation of an element or document node.</summary>
        public void setTypeAnnotation(int nodeNr, SchemaType type)
        {
            if (typeArray == null)
            {
                if (type == null || Untyped.INSTANCE.Equals(type))
                {
                    return;
                }
                typeArray = new SchemaType[nodeKind.Length];
            }
            typeArray[nodeNr] = type;
        }

        private HashSet<int> nilledElements;

        /// <summary>Record that an element is nilled (validated with xsi:nil="true").</summary>
        public void setNilled(int nodeNr)
        {
            (nilledElements ??= new HashSet<int>()).Add(nodeNr);
        }

        public bool isNilled(int nodeNr) => nilledElements != null && nilledElements.Contains(nodeNr);

        /// <summary>The type annotations of the nodes, by node number (null entries for untyped ones); null if no node is typed.</summary>
        public SchemaType[] getTypeArray() => typeArray;

        /// <summary>The name code for a node name: the fingerprint, with the number of the prefix in the bits above it.</summary>
        public int makeNameCode(NodeName name)
        {
            int fp = name.obtainFingerprint(namePool);
            string prefix = name.getPrefix();
            if (!prefixNumbers.TryGetValue(prefix, out int p))
            {
                p = prefixes.Count;
                prefixes.Add(prefix);
                prefixNumbers[prefix] = p;
            }
            return fp | (p << 20);
        }

        internal string getPrefixOf(int code) => prefixes[(int)((uint)code >> 20)];

        public int getNumberOfNodes() => numberOfNodes;

        public int getNumberOfAttributes() => numberOfAttributes;

        public int getNumberOfNamespaceMaps() => numberOfNamespaceMaps;

        public int getCharacterCount() => charBuffer.Length + commentBuffer.Length;

        /// <summary>The node with the given number.</summary>
        public NodeInfo getNode(int nr)
        {
            switch (nodeKind[nr])
            {
                case Type.DOCUMENT:
                    return new TinyDocumentImpl(this, nr);
                case Type.ELEMENT:
                    return new TinyElementImpl(this, nr);
                case Type.TEXT:
                    return new TinyTextImpl(this, nr);
                case Type.COMMENT:
                    return new TinyCommentImpl(this, nr);
                case Type.PROCESSING_INSTRUCTION:
                    return new TinyProcInstImpl(this, nr);
                default:
                    return null;
            }
        }

        /// <summary>The attribute with the given number.</summary>
        public TinyAttributeImpl getAttributeNode(int nr) => new TinyAttributeImpl(this, nr);

        internal SimpleType getAttributeType(int nr) => attType?[nr];

        internal int getAttributeProperties(int nr) => attProperties == null ? 0 : attProperties[nr];

        internal SchemaType getNodeType(int nr) => typeArray?[nr];

        internal UnicodeString getBufferContent(System.Text.StringBuilder buffer, int nr) =>
            StringView.tidy(buffer.ToString(alpha[nr], beta[nr]));

        // Navigation on node numbers: each returns -1 where there is no such node.

        internal int getParentNr(int nr)
        {
            if (depth[nr] == 0)
            {
                return -1;
            }
            int j = nr;
            while (next[j] > j)
            {
                j = next[j];
            }
            if (next[j] >= 0)
            {
                return next[j];
            }
            // the parent is still open: it is the nearest earlier node that is less deep
            int k = nr - 1;
            while (depth[k] >= depth[nr])
            {
                k--;
            }
            return k;
        }

        internal int getRootNr(int nr)
        {
            for (int p = getParentNr(nr); p >= 0; p = getParentNr(nr))
            {
                nr = p;
            }
            return nr;
        }

        internal int getFirstChildNr(int nr) => nr + 1 < numberOfNodes && depth[nr + 1] > depth[nr] ? nr + 1 : -1;

        internal int getNextSiblingNr(int nr) => next[nr] > nr ? next[nr] : -1;

        internal int getPreviousSiblingNr(int nr)
        {
            if (depth[nr] == 0)
            {
                return -1;
            }
            int k = nr - 1;
            while (k >= 0 && depth[k] > depth[nr])
            {
                k--;
            }
            return k >= 0 && depth[k] == depth[nr] ? k : -1;
        }

        /// <summary>The number of the first node after the subtree rooted at the node.</summary>
        internal int getEndOfSubtree(int nr)
        {
            int k = nr + 1;
            while (k < numberOfNodes && depth[k] > depth[nr])
            {
                k++;
            }
            return k;
        }

        public NodeInfo getRootNode() => numberOfNodes == 0 ? null : getNode(0);

        public long getDocumentNumber() => documentNumber;

        public Durability getDurability() => durability;

        public void setDurability(Durability durability)
        {
            this.durability = durability;
        }

        public bool isTyped() => typeArray != null || attType != null;

        public string getSystemId() => systemId;

        public void setSystemId(string uri)
        {
            systemId = uri;
        }

        /// <summary>The base URI of the root, where it differs from the system identifier.</summary>
        public string getBaseURI() => baseURI ?? systemId;

        public void setBaseURI(string uri)
        {
            baseURI = uri;
        }

        /// <summary>
        /// The element with an attribute of type ID (or an xml:id attribute) with the given value;
        /// with getParent, the parent of an element whose own typed content is the ID.
        /// </summary>
        public NodeInfo selectID(string id, bool getParent)
        {
            if (idTable == null)
            {
                idTable = new Dictionary<string, int>();
                int xmlId = namePool.getFingerprint(NamespaceUri.XML, "id");
                for (int a = 0; a < numberOfAttributes; a++)
                {
                    SimpleType t = getAttributeType(a);
                    if ((attCode[a] & NamePool.FP_MASK) == xmlId || (t != null && t.isIdType())
                        || (getAttributeProperties(a) & ReceiverOption.IS_ID) != 0)
                    {
                        idTable.TryAdd(attValue[a].Trim(), attParent[a]);
                    }
                }
                if (typeArray != null)
                {
                    for (int n = 0; n < numberOfNodes; n++)
                    {
                        if (nodeKind[n] == Type.ELEMENT && typeArray[n] != null && typeArray[n].isIdType())
                        {
                            string value = getNode(n).getStringValue().Trim();
                            int parent = getParentNr(n);
                            idTable.TryAdd(value, getParent && parent >= 0 ? parent : n);
                        }
                    }
                }
            }
            return idTable.TryGetValue(id, out int nr) ? getNode(nr) : null;
        }

        public void setUnparsedEntity(string name, string systemId, string publicId)
        {
            unparsedEntities ??= new Dictionary<string, string[]>();
            unparsedEntities.TryAdd(name, new[] { systemId, publicId });
        }

        public IEnumerator<string> getUnparsedEntityNames() =>
            (unparsedEntities == null ? (IEnumerable<string>)new string[0] : unparsedEntities.Keys).GetEnumerator();

        public string[] getUnparsedEntity(string name) =>
            unparsedEntities != null && unparsedEntities.TryGetValue(name, out string[] e) ? e : null;

        public void setUserData(string key, object value)
        {
            userData ??= new Dictionary<string, object>();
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
