namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;

    /// <summary>The state of a fold over a sequence, fed one item at a time.</summary>
    public interface Fold
    {
        void processItem(Item item);

        /// <summary>True when no further item can change the result, so the input need not be read to its end.</summary>
        bool isFinished();

        Sequence result();
    }
}
