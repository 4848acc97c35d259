namespace Saxon.Hej.serialize
{
    using System.IO;
    using System.Text;

    /// <summary>A UnicodeWriter that writes UTF-8 (without a byte order mark) to a byte stream.</summary>
    public class UTF8Writer : UnicodeWriterToWriter
    {
        public UTF8Writer(Stream stream) : base(new StreamWriter(stream, new UTF8Encoding(false)))
        {
        }
    }
}
