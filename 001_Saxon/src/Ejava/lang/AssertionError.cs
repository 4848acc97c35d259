namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when the engine reaches a state that its own logic rules out.
    /// </summary>
    public class AssertionError : Throwable
    {
        public AssertionError() { }

        public AssertionError(string message) : base(message) { }

        public AssertionError(global::System.Exception cause) : base(cause) { }

        public AssertionError(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
