namespace Saxon.Hej.type
{
    /// <summary>A simple type whose value space is the union of those of its member types.</summary>
    public interface UnionType : SimpleType
    {
    }
}
