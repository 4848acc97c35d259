namespace Saxon.Hej.type
{
    /// <summary>Information attached to an atomic value beyond its value: its type, and whatever else an implementation adds (such as a label).</summary>
    public interface AtomicMetadata
    {
        AtomicType getType();
    }
}
