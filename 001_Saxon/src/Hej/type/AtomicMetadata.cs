namespace Saxon.Hej.type
{
    /// <summary>Information attached to an atomic value beyond its value: its type, and whatever else an implementation adds (such as a label).</summary>
    public interface AtomicMetadata
    {
        AtomicType getType();

        /// <summary>The label of the value (see Item.getLabel), or null.</summary>
        ma.map.MapItem getLabel();
    }
}
