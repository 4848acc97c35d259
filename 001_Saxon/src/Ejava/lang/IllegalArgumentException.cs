namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Raised when an argument is not accepted; each constructor only passes its message and cause
    /// on to Throwable.
    /// </summary>
    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException() { }

        public IllegalArgumentException(string message) : base(message) { }

        public IllegalArgumentException(global::System.Exception cause) : base(cause) { }

        public IllegalArgumentException(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
