namespace Saxon.Hej.trans
{
    /// <summary>
    /// Thrown to stop parsing a source document early, once the rest of it is not needed (for
    /// example when a streamed evaluation has found its answer).
    /// </summary>
    public class QuitParsingException : XPathException
    {
        private readonly bool notifiedByConsumer;

        /// <param name="notifiedByConsumer">true if the consumer of the events asked for the stop,
        /// false if the parser stopped of its own accord</param>
        public QuitParsingException(bool notifiedByConsumer) : base("No more input required")
        {
            this.notifiedByConsumer = notifiedByConsumer;
        }

        public bool isNotifiedByConsumer()
        {
            return notifiedByConsumer;
        }
    }
}
