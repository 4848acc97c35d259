/*
 * Reads a whole resource as bytes and returns it as a base64Binary value. The stream comes from
 * the inherited resolver and is read in 4096-byte chunks, which are then joined into one array.
 * The stream is closed whatever the outcome, and I/O and URI failures are reported as SXJE0053.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejava.util;
using Saxon.Eej.functions.extfn;
using Saxon.Hej.lib;
using Saxon.Hej.value;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.functions;
using Saxon.Callbacks;
using Saxon.Ejavax.xml.transform;
using Saxon.Impl.Overrides;

namespace Saxon.Eej.functions.extfn
{
    public class ReadBinaryResource : ResourceAccessFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {

            Stream stream = null;
            try {

                string href = arguments[0].head().getStringValue();
                stream = resolveResourceAccess(context, href);

                // A resolver result that is not a readable stream arrives here as null and is
                // reported as an inaccessible URL.
                if (stream == null) {
                    throw new XPathException(
                            "saxon:read-binary-resource - invalid or inaccessible URL " + href, "SXJE0053");
                }
                IList<byte[]> buffers = new List<byte[]>();
                int totalBytes = 0;
                byte[] buffer;
                do {
                    buffer = new byte[4096];
                    int indicator = stream.Read(buffer, 0, buffer.Length);
                    if (isFinished(indicator)) {
                        break;
                    }
                    // A short read is trimmed so each stored chunk holds only real bytes; e.g.
                    // 5000 bytes read as 4096 then 904 are stored as chunks of those lengths,
                    // totalling 5000.
                    if (indicator < 4096) {
                        buffer = Arrays.copyOf(buffer, indicator);
                    }
                    buffers.Add(buffer);
                    totalBytes += indicator;
                } while (true);

                byte[] binaryData = new byte[totalBytes];
                int copiedBytes = 0;
                foreach (byte[] buff in buffers) {
                    Saxon.Ejava.lang.System.arraycopy(buff, 0, binaryData, copiedBytes, buff.Length);
                    copiedBytes += buff.Length;
                }
                return new Base64BinaryValue(binaryData);
            } catch (Exception e) {
                // IOException and UriFormatException, and an XPathException wrapping a
                // UriFormatException or FileNotFoundException, are rethrown as SXJE0053 errors;
                // anything else propagates unchanged.
                if (e is IOException || e is UriFormatException) {
                    throw new XPathException(
                        "saxon:read-binary-resource: I/O error: " + e.Message, "SXJE0053");
                } else if (e is XPathException) {
                    var sube = ((XPathException)e).getException();
                    if (sube is UriFormatException || sube is Saxon.Ejava.io.FileNotFoundException) {
                        throw new XPathException(
                        "saxon:read-binary-resource: I/O error: " + e.Message, "SXJE0053");
                    }
                }
                throw;
            } finally {
                if (stream != null) {
                    try {
                        // A failure while closing is ignored so it cannot hide the result or an
                        // earlier error.
                        stream.Close();
                    } catch (IOException err) {
                        // no action
                    }
                }
            }
        }

        private bool isFinished(int indicator) {
            return indicator == 0;
        }
    }
}
