namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;

    /// <summary>An iterator over items that are already held in memory.</summary>
    public interface GroundedIterator : SequenceIterator
    {
        /// <summary>True if the whole sequence is in memory, so that <c>materialize()</c> is cheap.</summary>
        bool isActuallyGrounded() => true;

        /// <summary>The whole sequence, whatever the position of the iterator.</summary>
        GroundedValue materialize();

        /// <summary>The items that have not yet been read.</summary>
        GroundedValue getResidue();
    }
}
