namespace Saxon.Ejava.io
{
    /// <summary>
    /// Signals that an input or output operation failed.
    /// </summary>
    public class IOException : Saxon.Ejava.lang.Throwable
    {
        public IOException() { }

        public IOException(string message) : base(message) { }
    }
}
