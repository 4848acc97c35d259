namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>The item type item(), which matches every item.</summary>
    public sealed class AnyItemType : ItemType
    {
        public static readonly AnyItemType INSTANCE = new AnyItemType();

        private AnyItemType() { }

        public static AnyItemType getInstance() => INSTANCE;

        public Genre getGenre() => Genre.ANY;

        public UType getUType() => UType.ANY;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public bool matches(Item item) => true;

        public PlainType getAtomizedItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public ItemType getPrimitiveItemType() => this;

        /// <summary>item() is not derived from any named type, so it has no fingerprint: -1.</summary>
        public int getPrimitiveType() => -1;

        public double getDefaultPriority() => -1;

        public string getBasicAlphaCode() => "";

        public string toExportString() => "item()";

        public override string ToString() => "item()";
    }
}
