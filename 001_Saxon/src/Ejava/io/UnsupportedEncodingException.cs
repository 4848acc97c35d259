namespace Saxon.Ejava.io
{
    /// <summary>
    /// Signals that a character encoding name is not supported.
    /// </summary>
    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException() { }

        public UnsupportedEncodingException(string encoding) : base(encoding) { }
    }
}
