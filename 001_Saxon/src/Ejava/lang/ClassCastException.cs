namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when an object is not of the type an operation needs.
    /// </summary>
    public class ClassCastException : Throwable
    {
        public ClassCastException() { }
    }
}
