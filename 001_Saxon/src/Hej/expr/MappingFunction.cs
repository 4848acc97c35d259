namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>A function that maps an item to a sequence of items (null for the empty sequence).</summary>
    public interface MappingFunction
    {
        SequenceIterator map(Item item);
    }
}
