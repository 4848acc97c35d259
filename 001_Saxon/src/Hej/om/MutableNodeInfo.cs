namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A node of a tree that can be updated in place, as XQuery Update applies its pending updates.</summary>
    public interface MutableNodeInfo : NodeInfo
    {
        /// <summary>Insert copies of the nodes (or the nodes themselves, where they are parentless nodes of this tree model) as the first or last children.</summary>
        void insertChildren(NodeInfo[] source, bool atStart, bool inherit);

        /// <summary>Insert the nodes as siblings immediately before or after this node.</summary>
        void insertSiblings(NodeInfo[] source, bool before, bool inherit);

        /// <summary>Remove an attribute of this element, given as an attribute node.</summary>
        void removeAttribute(NodeInfo attribute);

        void addAttribute(NodeName name, SimpleType attType, string value, int properties, bool inheritNamespaces);

        /// <summary>Detach the node, with its subtree, from its parent.</summary>
        void delete();

        /// <summary>Put the nodes in place of this one.</summary>
        void replace(NodeInfo[] replacement, bool inherit);

        void replaceStringValue(UnicodeString stringValue);

        void rename(NodeName newName, bool inheritNamespaces);

        /// <summary>Give an element or attribute a new type annotation (as in-situ validation does); other nodes keep theirs.</summary>
        void setTypeAnnotation(SchemaType type);

        /// <summary>Replace the attributes of an element; other nodes have none.</summary>
        void setAttributes(AttributeMap attributes);

        /// <summary>Mark the node (and, for an element, its ancestors) as no longer valid against its type.</summary>
        void removeTypeAnnotation();

        /// <summary>True if the node has been deleted from its tree.</summary>
        bool isDeleted();

        /// <summary>A builder making nodes of this tree model, that can then be inserted into the tree.</summary>
        Builder newBuilder();
    }
}
