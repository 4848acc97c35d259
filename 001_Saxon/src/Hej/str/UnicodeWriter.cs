namespace Saxon.Hej.str
{
    /// <summary>A destination for serialized output, written as code points.</summary>
    public interface UnicodeWriter
    {
        void write(string chars);

        void writeCodePoint(int codePoint);

        void flush() { }

        void close() { }
    }
}
