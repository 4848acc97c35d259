using System;
using Saxon.Hej.om;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// An error or warning passed to an error reporter: its message, code, location and kind.
    /// A reporter that wants processing to stop sets a termination message on it.
    /// </summary>
    public interface XmlProcessingError
    {
        string getMessage();

        /// <summary>The error code, or null if there is none.</summary>
        StructuredQName getErrorCodeQName();

        /// <summary>The location of the error, or null if unknown.</summary>
        Location getLocation();

        bool isWarning();

        bool isStaticError();

        bool isTypeError();

        /// <summary>The underlying exception, or null.</summary>
        Exception getCause();

        /// <summary>This error, marked as a warning.</summary>
        XmlProcessingError asWarning();

        /// <summary>Ask the processor to stop: the message becomes that of the error that ends processing.</summary>
        void setTerminationMessage(string message);

        /// <summary>The message set by <see cref="setTerminationMessage"/>, or null if processing may continue.</summary>
        string getTerminationMessage();
    }
}
