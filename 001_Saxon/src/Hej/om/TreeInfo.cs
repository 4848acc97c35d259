namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Ejavax.xml.transform;

    /// <summary>Information about a tree (a document or fragment) as a whole.</summary>
    public interface TreeInfo : Source
    {
        NodeInfo getRootNode();

        Configuration getConfiguration();

        /// <summary>A number that identifies the tree; document order between trees follows it.</summary>
        long getDocumentNumber();

        Durability getDurability();

        /// <summary>True if some element or attribute has a type annotation other than untyped.</summary>
        bool isTyped();

        /// <summary>True if the tree can be updated in place.</summary>
        bool isMutable() => false;

        /// <summary>The element with the given ID value, or null.</summary>
        NodeInfo selectID(string id, bool getParent);

        IEnumerator<string> getUnparsedEntityNames();

        /// <summary>The system and public identifiers of the named unparsed entity, or null.</summary>
        string[] getUnparsedEntity(string name);

        void setUserData(string key, object value);

        object getUserData(string key);
    }
}
