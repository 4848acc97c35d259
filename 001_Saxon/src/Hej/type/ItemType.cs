namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>A type of items, as used in a sequence type: item(), node(), xs:string, function(*), ...</summary>
    public interface ItemType
    {
        /// <summary>The broad kind of item the type matches.</summary>
        Genre getGenre();

        /// <summary>The set of primitive item kinds that the type's instances may belong to.</summary>
        UType getUType();

        /// <summary>True if the type matches only atomic values.</summary>
        bool isAtomicType();

        /// <summary>True if the type is atomic, or a union of atomic types whose members are all plain.</summary>
        bool isPlainType();

        /// <summary>True if the item is an instance of this type.</summary>
        bool matches(Item item);

        /// <summary>The primitive type from which this type derives: a built-in primitive atomic type, a node kind type, or a function type.</summary>
        ItemType getPrimitiveItemType();

        /// <summary>The fingerprint of the primitive type (for a node type, its node kind).</summary>
        int getPrimitiveType();

        /// <summary>The type of the atomic values that atomizing an instance yields, or null if instances cannot be atomized.</summary>
        PlainType getAtomizedItemType();

        /// <summary>The default priority of a match pattern consisting of this type alone.</summary>
        double getDefaultPriority();

        /// <summary>A short code identifying the type's place in the type hierarchy.</summary>
        string getBasicAlphaCode();

        /// <summary>The type as it is written in an exported package.</summary>
        string toExportString();
    }
}
