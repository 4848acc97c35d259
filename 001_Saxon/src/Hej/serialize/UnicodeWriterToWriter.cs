namespace Saxon.Hej.serialize
{
    using System.IO;
    using Saxon.Hej.str;

    /// <summary>A UnicodeWriter that sends its output to a .NET TextWriter, which does the encoding; each newline is written as the newline string given.</summary>
    public class UnicodeWriterToWriter : UnicodeWriter
    {
        protected TextWriter writer;
        private readonly string newline;

        public UnicodeWriterToWriter(TextWriter writer, string newline = "\n")
        {
            this.writer = writer;
            this.newline = newline;
        }

        public void write(string chars)
        {
            writer.Write(newline == "\n" ? chars : chars.Replace("\n", newline));
        }

        public void writeCodePoint(int codePoint)
        {
            if (codePoint == '\n')
            {
                writer.Write(newline);
            }
            else if (codePoint < 65536)
            {
                writer.Write((char)codePoint);
            }
            else
            {
                writer.Write(char.ConvertFromUtf32(codePoint));
            }
        }

        public void flush()
        {
            writer.Flush();
        }

        public void close()
        {
            writer.Dispose();
        }
    }
}
