namespace Saxon.Hej.type
{
    using Saxon.Ejava.lang;

    /// <summary>
    /// Thrown when a reference to a schema component cannot be resolved because no component
    /// of that name is present.
    /// </summary>
    public class MissingComponentException : Throwable
    {
        public MissingComponentException(string message) : base(message) { }

        public virtual string getMessage() => Message;
    }
}
