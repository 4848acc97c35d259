namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>The named item types of a package (such as XQuery's "declare type"), usable wherever an item type can be written.</summary>
    public class TypeAliasManager
    {
        private readonly Dictionary<StructuredQName, ItemType> aliases = new Dictionary<StructuredQName, ItemType>();

        public void registerTypeAlias(StructuredQName name, ItemType type)
        {
            aliases[name] = type;
        }

        /// <summary>The item type the name stands for, or null if it names none.</summary>
        public ItemType getItemType(StructuredQName name) => aliases.TryGetValue(name, out ItemType t) ? t : null;
    }
}
