namespace Saxon.Hej.tree.iter
{
    using System;
    using System.IO;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Hej.z;
    using Saxon.Impl.Helpers;

    /// <summary>
    /// The lines of a text resource as strings, read one at a time: lines end at CRLF, CR or LF, and a final line
    /// terminator does not start another line. A character the checker rejects is an error (FOUT1190), or with
    /// fallback is replaced by U+FFFD. The reader is closed when the lines run out or the iterator is closed.
    /// </summary>
    public abstract class TextLinesIterator : SequenceIterator
    {
        protected LineNumberReader reader;
        protected IntPredicateProxy checker;
        protected Uri uri;
        protected bool fallback;

        /// <summary>Subclasses set the reader and other fields, then call this so the reader is released.</summary>
        protected void arrangeCleanup(TextReader reader, XPathContext context)
        {
            this.reader = reader as LineNumberReader ?? new LineNumberReader(reader);
        }

        public Item next()
        {
            if (reader == null)
            {
                return null;
            }
            string line;
            try
            {
                line = reader.ReadLine();
            }
            catch (IOException e)
            {
                close();
                throw new XPathException("Failed to read " + uri + ": " + e.Message, "FOUT1170");
            }
            if (line == null)
            {
                close();
                return null;
            }
            if (reader.getLineNumber() == 0 && line.Length > 0 && line[0] == '\uFEFF')
            {
                line = line.Substring(1);
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(line.Length);
            for (int i = 0; i < line.Length; i++)
            {
                bool pair = char.IsHighSurrogate(line[i]) && i + 1 < line.Length && char.IsLowSurrogate(line[i + 1]);
                int c = pair ? char.ConvertToUtf32(line[i], line[i + 1]) : line[i];
                if (!checker.test(c))
                {
                    if (!fallback)
                    {
                        int lineNumber = reader.getLineNumber() + 1;
                        close();
                        throw new XPathException("Invalid XML character (x" + c.ToString("X") + ") in " + uri + " at line " + lineNumber, "FOUT1190");
                    }
                    c = 0xFFFD;
                }
                sb.Append(char.ConvertFromUtf32(c));
                if (pair)
                {
                    i++;
                }
            }
            return new StringValue(sb.ToString());
        }

        public void close()
        {
            reader?.Dispose();
            reader = null;
        }
    }
}
