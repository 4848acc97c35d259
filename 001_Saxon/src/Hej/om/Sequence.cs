namespace Saxon.Hej.om
{
    /// <summary>
    /// A sequence of items: either grounded (held in memory) or lazily evaluated through an iterator.
    /// </summary>
    public interface Sequence
    {
        /// <summary>The first item, or null if the sequence is empty.</summary>
        Item head();

        /// <summary>An iterator over the items; for a lazy sequence this may be callable only once.</summary>
        SequenceIterator iterate();

        /// <summary>The sequence in a form that can be read more than once.</summary>
        Sequence makeRepeatable() => materialize();

        /// <summary>The items of the sequence, held in memory.</summary>
        GroundedValue materialize() => SequenceTool.toGroundedValue(iterate());
    }
}
