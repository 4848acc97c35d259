namespace Saxon.Hej.tree.util
{
    using System;
    using Saxon.Hej.om;

    /// <summary>Static helpers for navigating a tree, for any implementation of NodeInfo.</summary>
    public static class Navigator
    {
        private const int ELEMENT = 1, DOCUMENT = 9;

        /// <summary>True if a is d, or an ancestor of d.</summary>
        public static bool isAncestorOrSelf(NodeInfo a, NodeInfo d)
        {
            for (GNode n = d; n != null; n = n.getParent())
            {
                if (a.Equals(n))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if the two nodes have the same name (local part and namespace).</summary>
        public static bool haveSameName(NodeInfo n1, NodeInfo n2)
        {
            if (n1.hasFingerprint() && n2.hasFingerprint())
            {
                return n1.getFingerprint() == n2.getFingerprint();
            }
            return n1.getLocalPart() == n2.getLocalPart() && n1.getNamespaceUri().Equals(n2.getNamespaceUri());
        }

        /// <summary>
        /// The base URI of a node: for an element, its xml:base attribute resolved against the base
        /// URI of its parent, else the parent's base URI; for a document or a parentless node, its
        /// system identifier; for other nodes, the base URI of the parent.
        /// </summary>
        public static string getBaseURI(NodeInfo node)
        {
            NodeInfo parent = node.getParent() as NodeInfo;
            int kind = node.getNodeKind();
            if (kind == DOCUMENT || parent == null)
            {
                string xmlBase = kind == ELEMENT ? node.getAttributeValue(NamespaceUri.XML, "base") : null;
                return xmlBase == null ? node.getSystemId() : resolve(xmlBase, node.getSystemId());
            }
            string parentBase = getBaseURI(parent);
            if (kind == ELEMENT)
            {
                string xmlBase = node.getAttributeValue(NamespaceUri.XML, "base");
                if (xmlBase != null)
                {
                    return resolve(xmlBase, parentBase);
                }
            }
            return parentBase;
        }

        private static string resolve(string relative, string baseUri)
        {
            if (baseUri != null && Uri.TryCreate(baseUri, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, relative, out Uri r))
            {
                return r.AbsoluteUri;
            }
            return relative;
        }
    }
}
