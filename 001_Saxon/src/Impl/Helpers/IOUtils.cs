/*
 * Stream helpers: one wraps a stream in a writer for a named encoding, the other drains a stream
 * into a byte array.
 */
using System;
using System.Text;
using System.IO;
using Saxon.Ejava.io;

namespace Saxon.Impl.Helpers;


public class IOUtils
{
    public static StreamWriter newOutputStreamWriter(Stream stream, string encoding) {
       Encoding enc;
       // The name "utf-8" is matched ignoring case and gets an encoding with no byte-order mark.
       // Other names go to Encoding.GetEncoding, and an unknown name comes out as
       // UnsupportedEncodingException.
       if (encoding.Equals("utf-8", StringComparison.OrdinalIgnoreCase)) {
           enc = new UTF8Encoding(false);
       } else {
           try {
               enc = Encoding.GetEncoding(encoding);
           } catch (ArgumentException) {
               throw new UnsupportedEncodingException();
           }
       }
       return new StreamWriter(stream, enc);
    }

    public static byte[] readAllBytes(Stream stream) {
        byte[] bytes;
        // Disposing the BinaryReader also closes the stream that was passed in.
        using (BinaryReader reader = new BinaryReader(stream)) {
            using (MemoryStream ms = new MemoryStream()) {
                stream.CopyTo(ms);
                bytes = ms.ToArray();
            }
        }

        return bytes;
    }
}
