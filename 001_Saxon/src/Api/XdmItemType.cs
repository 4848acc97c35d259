namespace Saxon.Api
{
    using Saxon.Hej.type;

    /// <summary>An item type of the XDM data model, wrapping an item type of the engine.</summary>
    public abstract class XdmItemType
    {
        private readonly ItemType type;

        internal XdmItemType(ItemType type)
        {
            this.type = type;
        }

        /// <summary>Ask whether an item is an instance of this type.</summary>
        public abstract bool Matches(XdmItem item);

        /// <summary>Ask whether every instance of another type is an instance of this one.</summary>
        public abstract bool Subsumes(XdmItemType other);

        /// <summary>The engine item type this wraps.</summary>
        public ItemType Unwrap() => type;
    }
}
