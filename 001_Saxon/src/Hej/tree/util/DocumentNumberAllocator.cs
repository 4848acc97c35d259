namespace Saxon.Hej.tree.util
{
    using System.Threading;

    /// <summary>Gives out the numbers of documents that are streamed: negative, so never equal to the number of a tree.</summary>
    public class DocumentNumberAllocator
    {
        private long nextStreamed;

        public long allocateStreamedDocumentNumber() => Interlocked.Decrement(ref nextStreamed);
    }
}
