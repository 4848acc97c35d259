using Saxon.Ejava.lang;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Thrown when an element is asked for and there is none, as from an exhausted iterator.
    /// </summary>
    public class NoSuchElementException : Throwable
    {
        public NoSuchElementException() { }

        public NoSuchElementException(string message) : base(message) { }
    }
}
