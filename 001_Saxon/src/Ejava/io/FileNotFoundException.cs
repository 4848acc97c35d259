namespace Saxon.Ejava.io
{
    /// <summary>
    /// Signals that a file could not be opened, because it is missing, is a directory or may not be accessed.
    /// </summary>
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
