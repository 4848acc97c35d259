namespace Saxon.Hej.type
{
    using System.Collections.Generic;

    /// <summary>An atomic type, or a union type whose members are all plain types: a type of atomic values only.</summary>
    public interface PlainType : ItemType
    {
        /// <summary>The atomic types that make up this type: itself for an atomic type, the flattened members for a union.</summary>
        IList<PlainType> getPlainMemberTypes();
    }
}
