using Saxon.Ejava.lang;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Thrown when a string is not a valid lexical QName.
    /// </summary>
    public class QNameException : Throwable
    {
        public QNameException(string message) : base(message) { }
    }
}
