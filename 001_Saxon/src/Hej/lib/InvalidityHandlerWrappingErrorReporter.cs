namespace Saxon.Hej.lib
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// An InvalidityHandler that passes each invalidity to an ErrorReporter as an error. If the
    /// reporter sets a termination message, validation stops with an exception carrying it.
    /// </summary>
    public class InvalidityHandlerWrappingErrorReporter : InvalidityHandler
    {
        private readonly ErrorReporter errorReporter;

        public InvalidityHandlerWrappingErrorReporter(ErrorReporter errorReporter)
        {
            this.errorReporter = errorReporter;
        }

        public void startReporting(string systemId)
        {
        }

        public void reportInvalidity(Invalidity failure)
        {
            XPathException e = failure.makeException();
            AbsolutePath path = failure.getPath();
            if (path != null)
            {
                e = e.withMessage(e.Message + " (at " + path + ")");
            }
            XmlProcessingException err = new XmlProcessingException(e);
            errorReporter.report(err);
            string stop = err.getTerminationMessage();
            if (stop != null)
            {
                throw e.withMessage(stop);
            }
        }

        public Sequence endReporting() => EmptySequence.INSTANCE;
    }
}
