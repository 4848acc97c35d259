namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Raised for a null where a value is required; the constructors only pass message and cause on
    /// to Throwable.
    /// </summary>
    public class NullPointerException : Throwable
    {
        public NullPointerException() { }

        public NullPointerException(string message) : base(message) { }

        public NullPointerException(global::System.Exception cause) : base(cause) { }

        public NullPointerException(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
