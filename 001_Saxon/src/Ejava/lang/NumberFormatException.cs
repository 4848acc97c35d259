namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when text cannot be read as a number; an illegal argument, as in Java.
    /// </summary>
    public class NumberFormatException : IllegalArgumentException
    {
        public NumberFormatException() { }

        public NumberFormatException(string message) : base(message) { }
    }
}
