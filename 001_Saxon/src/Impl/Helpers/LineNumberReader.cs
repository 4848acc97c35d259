/*
 * Wraps a TextReader and counts line ends as characters pass through Read. "\n", "\r\n" and a lone
 * "\r" each count as one line end.
 */
using System;
using System.IO;

namespace Saxon.Impl.Helpers;

/// <summary>
/// LineNumberReader - Need custom LNR as the existing stock
/// version .NET version does not work like the Java
/// version!
/// </summary>
public class LineNumberReader : TextReader {
    private readonly TextReader reader;
    /// <summary>
    /// b is the last character returned, and line is the count of line ends passed so far, starting
    /// at zero.
    /// </summary>
    int b, line;

    public LineNumberReader(TextReader reader) {
        this.reader = reader;
    }

    public LineNumberReader(TextReader reader, int bufferSize) {
        this.reader = reader;
    }

    public int getLineNumber() {
        return line;
    }

    public override int Peek() {
        return reader.Peek();
    }

    public override int Read() {
        int a;
        try {
            a = reader.Read();
            // The count rises only when the character after a break is read, so "\r\n" counts
            // once. For example, reading "a\r\nb" leaves line at 0 through the '\n' and raises it
            // to 1 when 'b' is read.
            if (b == '\n' || (b=='\r' && a != '\n')) {
                line++;
            }
            return b = a;
        }catch (IOException) {
            throw;
        }catch(Exception e) {
            throw new IOException(e.Message);
        }
    }


    protected override void Dispose(bool disposing) {
        if (disposing) {
            reader.Dispose();
        }
    }
}
