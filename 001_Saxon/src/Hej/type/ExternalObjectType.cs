namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>The type of items that wrap objects of the host platform; each platform supplies its own kinds.</summary>
    public abstract class ExternalObjectType : ItemType
    {
        public Genre getGenre() => Genre.EXTERNAL;

        public UType getUType() => UType.EXTENSION;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public abstract bool matches(Item item);

        public abstract ItemType getPrimitiveItemType();

        public abstract int getPrimitiveType();

        public abstract PlainType getAtomizedItemType();

        public abstract double getDefaultPriority();

        public abstract string getBasicAlphaCode();

        public abstract string toExportString();
    }
}
