namespace Saxon.Hej.om
{
    using Saxon.Hej.trans;

    /// <summary>
    /// A sequence whose items are delivered by an iterator on demand. It can be read only once:
    /// <c>makeRepeatable()</c> gives a form that can be read again.
    /// </summary>
    public class LazySequence : Sequence
    {
        private readonly SequenceIterator iterator;
        private bool used;

        public LazySequence(SequenceIterator iterator)
        {
            this.iterator = iterator;
        }

        public virtual Item head()
        {
            return iterate().next();
        }

        /// <summary>The underlying iterator; an error if it has already been handed out.</summary>
        public virtual SequenceIterator iterate()
        {
            if (used)
            {
                throw new UncheckedXPathException(new XPathException("A lazy sequence can be read only once"));
            }
            used = true;
            return iterator;
        }

        public virtual GroundedValue materialize() => SequenceTool.toGroundedValue(iterate());

        public virtual Sequence makeRepeatable() => materialize();
    }
}
