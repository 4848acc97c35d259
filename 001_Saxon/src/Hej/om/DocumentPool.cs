namespace Saxon.Hej.om
{
    using System.Collections.Generic;

    /// <summary>
    /// The documents loaded by URI during one execution, so that loading the same URI again gives the
    /// same document (fn:doc is stable), and the URIs found unavailable, which stay so.
    /// </summary>
    public class DocumentPool
    {
        private readonly Dictionary<DocumentKey, TreeInfo> documents = new Dictionary<DocumentKey, TreeInfo>();
        private readonly HashSet<DocumentKey> unavailable = new HashSet<DocumentKey>();

        /// <summary>The document loaded from the URI, or null.</summary>
        public TreeInfo find(DocumentKey key)
        {
            lock (documents)
            {
                return documents.TryGetValue(key, out TreeInfo doc) ? doc : null;
            }
        }

        public void add(TreeInfo doc, DocumentKey key)
        {
            lock (documents)
            {
                documents[key] = doc;
            }
        }

        /// <summary>The URI the document containing the node was loaded from, or null if it is not in the pool.</summary>
        public string getDocumentURI(NodeInfo node)
        {
            TreeInfo tree = node.getTreeInfo();
            lock (documents)
            {
                foreach (KeyValuePair<DocumentKey, TreeInfo> e in documents)
                {
                    if (e.Value == tree)
                    {
                        return e.Key.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>Removes the document from the pool, so a later load of its URI reads it again.</summary>
        public TreeInfo discard(TreeInfo doc)
        {
            lock (documents)
            {
                foreach (KeyValuePair<DocumentKey, TreeInfo> e in documents)
                {
                    if (e.Value == doc)
                    {
                        documents.Remove(e.Key);
                        return doc;
                    }
                }
            }
            return doc;
        }

        /// <summary>Records that the URI could not be loaded, so that it is treated as unavailable for the rest of the execution.</summary>
        public void markUnavailable(DocumentKey key)
        {
            lock (documents)
            {
                unavailable.Add(key);
            }
        }

        public bool isMarkedUnavailable(DocumentKey key)
        {
            lock (documents)
            {
                return unavailable.Contains(key);
            }
        }
    }
}
