namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Raised for an operation an object does not offer; each constructor only passes its message
    /// and cause on to Throwable.
    /// </summary>
    public class UnsupportedOperationException : Throwable
    {
        public UnsupportedOperationException() { }

        public UnsupportedOperationException(string message) : base(message) { }

        public UnsupportedOperationException(global::System.Exception cause) : base(cause) { }

        public UnsupportedOperationException(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
