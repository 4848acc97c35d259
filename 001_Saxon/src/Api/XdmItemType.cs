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

        /// <summary>The API item type for an engine item type: an atomic type, or else the most general type of its kind (node, map, array, function, item).</summary>
        internal static XdmItemType MakeXdmItemType(ItemType type, Saxon.Hej.Configuration config) => type switch
        {
            AtomicType atomic => new XdmAtomicType(atomic, config),
            Saxon.Hej.pattern.nodetest.NodeTest => XdmAnyNodeType.Instance,
            Saxon.Hej.ma.arrays.ArrayItemType => XdmAnyArrayType.Instance,
            Saxon.Hej.ma.map.MapType => XdmAnyMapType.Instance,
            FunctionItemType => XdmAnyFunctionType.Instance,
            _ => XdmAnyItemType.Instance
        };
    }
}
