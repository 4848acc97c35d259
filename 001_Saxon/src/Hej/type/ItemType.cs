using Saxon.Hej.om;

namespace Saxon.Hej.type
{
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
    }
}
