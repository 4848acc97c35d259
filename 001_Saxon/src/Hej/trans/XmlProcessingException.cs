using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// An XPathException presented as an error to be reported.
    /// </summary>
    public class XmlProcessingException : XmlProcessingError
    {
        /// <summary>
        /// The wrapped exception is never null-checked; most getters below dereference it, so it
        /// must be supplied.
        /// </summary>
        private readonly XPathException exception;
        private bool warning;
        private string terminationMessage;

        public XmlProcessingException(XPathException exception)
        {
            this.exception = exception;
        }

        public XPathException getXPathException()
        {
            return exception;
        }

        public string getMessage()
        {
            return exception.Message;
        }

        public StructuredQName getErrorCodeQName()
        {
            return exception.getErrorCodeQName();
        }

        public Location getLocation()
        {
            return exception.getLocator();
        }

        public bool isWarning()
        {
            return warning;
        }

        public void setWarning(bool warning)
        {
            this.warning = warning;
        }

        public bool isStaticError()
        {
            return exception.isStaticError();
        }

        public bool isTypeError()
        {
            return exception.isTypeError();
        }

        /// <summary>
        /// Returns the wrapped exception itself, not that exception's own inner cause.
        /// </summary>
        public Exception getCause()
        {
            return exception;
        }

        /// <summary>Mark this error as a warning, and return it.</summary>
        public XmlProcessingException asWarning()
        {
            // Changes this object rather than making a warning copy, so every holder of it sees
            // the change.
            warning = true;
            return this;
        }

        /// <summary>
        /// The interface version hands back the same object as the public method.
        /// </summary>
        XmlProcessingError XmlProcessingError.asWarning()
        {
            return asWarning();
        }

        public void setTerminationMessage(string message)
        {
            terminationMessage = message;
        }

        public string getTerminationMessage()
        {
            return terminationMessage;
        }
    }
}
