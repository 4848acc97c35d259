using System;

namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// An error that occurred while compiling or running a transformation, possibly wrapping the
    /// exception that caused it.
    /// </summary>
    public class TransformerException : Saxon.Ejava.lang.Throwable
    {
        public TransformerException(string message) : base(message) { }

        public TransformerException(Exception cause) : base(cause) { }

        public TransformerException(string message, Exception cause) : base(message, cause) { }

        /// <summary>The wrapped exception, or null if there is none.</summary>
        public Exception getException() => InnerException;
    }
}
