namespace Saxon.Hej.lib
{
    using Saxon.Hej.s9api;

    /// <summary>Receives the errors and warnings reported while processing, for example by a validator.</summary>
    public interface ErrorReporter
    {
        void report(XmlProcessingError error);
    }
}
