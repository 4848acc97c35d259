namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Information about a tree held in some other model (a wrapped DOM, for instance): its root node,
    /// configuration, system identifier and user data. It knows of no IDs or unparsed entities unless
    /// a subclass finds them in the underlying model.
    /// </summary>
    public class GenericTreeInfo : TreeInfo
    {
        private static long documentNumberAllocator;

        private readonly Configuration config;
        private readonly long documentNumber = allocateDocumentNumber();
        protected internal NodeInfo root;
        private string systemId;
        private Dictionary<string, object> userData;

        public GenericTreeInfo(Configuration config)
        {
            this.config = config;
        }

        /// <summary>A number not yet given to any tree, of this or of another tree model.</summary>
        internal static long allocateDocumentNumber() => Interlocked.Increment(ref documentNumberAllocator);

        public void setRootNode(NodeInfo root)
        {
            this.root = root;
        }

        public NodeInfo getRootNode() => root;

        public Configuration getConfiguration() => config;

        public long getDocumentNumber() => documentNumber;

        public Durability getDurability() => Durability.LASTING;

        public bool isTyped() => false;

        public string getSystemId() => systemId;

        public void setSystemId(string uri)
        {
            systemId = uri;
        }

        public virtual NodeInfo selectID(string id, bool getParent) => null;

        public virtual IEnumerator<string> getUnparsedEntityNames() => ((IEnumerable<string>)new string[0]).GetEnumerator();

        public virtual string[] getUnparsedEntity(string name) => null;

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
