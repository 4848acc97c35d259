namespace Saxon.Hej.serialize
{
    using System.IO;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.lib;
    using Saxon.Hej.serialize.charcode;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using File = Saxon.Ejava.io.File;

    /// <summary>
    /// A StreamResult together with the output encoding: gives the UnicodeWriter that serialized
    /// output is written to, opening a file when the result names only a system identifier.
    /// </summary>
    public class ExpandedStreamResult
    {
        private readonly StreamResult result;
        private readonly string encoding;
        private readonly bool byteOrderMark;
        private readonly string newline;
        private bool mustClose;

        public ExpandedStreamResult(StreamResult result, Properties properties)
        {
            this.result = result;
            encoding = properties.getProperty(SaxonOutputKeys.ENCODING) ?? "UTF-8";
            byteOrderMark = "yes".Equals(Saxon.Hej.value.Whitespace.trim(properties.getProperty("byte-order-mark")));
            newline = properties.getProperty("{http://saxon.sf.net/}newline") ?? "\n";
        }

        /// <summary>
        /// The writer for the output: the result's TextWriter if it has one, else a writer in the
        /// output encoding over its stream (with a byte order mark if byte-order-mark="yes"), else over a new file named by its system ID;
        /// each newline written as saxon:newline asks.
        /// </summary>
        public UnicodeWriter obtainUnicodeWriter()
        {
            if (result.getWriter() != null)
            {
                return new UnicodeWriterToWriter(result.getWriter(), newline);
            }
            Stream stream = result.getOutputStream();
            if (stream == null)
            {
                string systemId = result.getSystemId();
                if (systemId == null)
                {
                    throw new XPathException("Result has no system ID, writer, or output stream defined", "SXRD0004");
                }
                File file = makeWritableOutputFile(systemId);
                stream = new FileStream(file.getPath(), FileMode.Create);
                result.setOutputStream(stream);
                mustClose = true;
            }
            global::System.Text.Encoding enc = CharacterSet.getEncoding(encoding);
            if (byteOrderMark && enc is global::System.Text.UTF8Encoding)
            {
                enc = new global::System.Text.UTF8Encoding(true);
            }
            return new UnicodeWriterToWriter(new StreamWriter(stream, enc), newline);
        }

        /// <summary>True if the writer was opened here (on a file) and so is to be closed after use.</summary>
        public bool isMustCloseAfterUse() => mustClose;

        /// <summary>The file named by a system ID (a file URI or a path), creating its directory if need be.</summary>
        public static File makeWritableOutputFile(string systemId)
        {
            File file;
            if (global::System.Uri.TryCreate(systemId, global::System.UriKind.Absolute, out global::System.Uri uri) && uri.IsFile)
            {
                file = new File(uri);
            }
            else
            {
                file = new File(systemId);
            }
            File dir = new File(file.getAbsolutePath()).getParentFile();
            if (dir != null && !dir.exists())
            {
                dir.mkdirs();
            }
            return file;
        }
    }
}
