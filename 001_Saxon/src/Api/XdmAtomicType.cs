namespace Saxon.Api
{
    using Saxon.Hej;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>An atomic type, built in or user-defined, as an item type of the API.</summary>
    public class XdmAtomicType : XdmItemType
    {
        private readonly Configuration config;

        internal XdmAtomicType(AtomicType type, Configuration config) : base(type)
        {
            this.config = config;
        }

        /// <summary>The name of the type, for example xs:integer.</summary>
        public QName Name => new QName(((AtomicType)Unwrap()).getTypeName());

        public override bool Matches(XdmItem item) => Unwrap().matches((Item)item.value);

        public override bool Subsumes(XdmItemType other) => other.Unwrap() is AtomicType && config.getTypeHierarchy().isSubType(other.Unwrap(), Unwrap());

        public override string ToString() => Name.ToString();
    }
}
