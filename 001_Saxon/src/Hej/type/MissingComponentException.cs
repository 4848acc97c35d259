using Saxon.Ejava.lang;

namespace Saxon.Hej.type
{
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
