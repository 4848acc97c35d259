namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;

    /// <summary>The state of a <see cref="FoldingFunction"/> as it reads its input one item at a time.</summary>
    public interface Fold
    {
        /// <summary>Takes the next item of the input.</summary>
        void processItem(Item item);

        /// <summary>True if no further input can change the result.</summary>
        bool isFinished();

        /// <summary>The result, once the input has been read.</summary>
        Sequence result();
    }
}
