namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Base of the Java-style exceptions that the engine throws and catches: a .NET exception
    /// with a message and an optional cause.
    /// </summary>
    public class Throwable : global::System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }

        public Throwable(global::System.Exception cause) : base(cause?.Message, cause) { }

        public Throwable(string message, global::System.Exception cause) : base(message, cause) { }
    }
}
