namespace Saxon.Hej.type
{
    /// <summary>An atomic type, or a union type whose members are all plain types: a type of atomic values only.</summary>
    public interface PlainType : ItemType
    {
    }
}
