namespace Saxon.Api
{
    using System;
    using Saxon.Hej.trans;

    /// <summary>The exception thrown by the API when a request fails; the engine's exception, if any, is the inner exception.</summary>
    [Serializable]
    public class SaxonApiException : Exception
    {
        public SaxonApiException(string message) : base(message) { }

        public SaxonApiException(Exception cause) : base(cause.Message, cause) { }

        /// <summary>The error code (for example err:XTSE0010), or null if there is none.</summary>
        public QName ErrorCode => InnerException is XPathException e && e.getErrorCodeQName() != null ? new QName(e.getErrorCodeQName()) : null;

        /// <summary>The line number where the error was found, or -1 if unknown.</summary>
        public int LineNumber => (InnerException as XPathException)?.getLocator()?.getLineNumber() ?? -1;

        /// <summary>The URI of the module where the error was found, or null if unknown.</summary>
        public string ModuleUri => (InnerException as XPathException)?.getLocator()?.getSystemId();
    }
}
