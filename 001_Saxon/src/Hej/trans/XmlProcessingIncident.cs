using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// An error or warning to be reported that is not (or not yet) an exception: a message with an
    /// optional error code and location.
    /// </summary>
    public class XmlProcessingIncident : XmlProcessingError
    {
        private readonly string message;
        private readonly StructuredQName errorCode;
        private readonly Location location;
        private bool warning;
        private bool staticError;
        private string terminationMessage;
        private Exception cause;

        public XmlProcessingIncident(string message)
        {
            this.message = message;
        }

        /// <param name="errorCode">the local part of an error code in the standard error namespace</param>
        public XmlProcessingIncident(string message, string errorCode) : this(message)
        {
            this.errorCode = errorCode == null ? null : new StructuredQName("err", XPathException.ERR, errorCode);
        }

        public XmlProcessingIncident(string message, string errorCode, Location location) : this(message, errorCode)
        {
            this.location = location?.saveLocation();
        }

        public string getMessage()
        {
            return message;
        }

        public StructuredQName getErrorCodeQName()
        {
            return errorCode;
        }

        public Location getLocation()
        {
            return location;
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
            return staticError;
        }

        public void setStaticError(bool isStatic)
        {
            staticError = isStatic;
        }

        public bool isTypeError()
        {
            return false;
        }

        public Exception getCause()
        {
            return cause;
        }

        public void setCause(Exception cause)
        {
            this.cause = cause;
        }

        /// <summary>Mark this incident as a warning, and return it.</summary>
        public XmlProcessingIncident asWarning()
        {
            warning = true;
            return this;
        }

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
