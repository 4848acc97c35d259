namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Raised when a call comes at a time the object's state does not allow; the constructors only
    /// pass message and cause on to Throwable.
    /// </summary>
    public class IllegalStateException : Throwable
    {
        public IllegalStateException() { }

        public IllegalStateException(string message) : base(message) { }

        public IllegalStateException(global::System.Exception cause) : base(cause) { }

        public IllegalStateException(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
