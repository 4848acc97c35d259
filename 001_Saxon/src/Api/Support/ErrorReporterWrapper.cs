namespace Saxon.Api.Support
{
    using Saxon.Hej.s9api;

    /// <summary>An engine error reporter passing each error to a user's <see cref="ErrorReporter"/> delegate.</summary>
    internal class ErrorReporterWrapper : Saxon.Hej.lib.ErrorReporter
    {
        private readonly ErrorReporter reporter;

        public ErrorReporterWrapper(ErrorReporter reporter)
        {
            this.reporter = reporter;
        }

        public void report(XmlProcessingError error) => reporter(new Error(error));
    }
}
