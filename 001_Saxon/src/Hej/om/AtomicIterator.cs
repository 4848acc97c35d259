namespace Saxon.Hej.om
{
    using Saxon.Hej.value;

    /// <summary>An iterator whose items are all atomic values.</summary>
    public interface AtomicIterator : SequenceIterator
    {
        /// <summary>The next atomic value, or null if there are no more.</summary>
        new AtomicValue next();

        Item SequenceIterator.next() => next();
    }
}
