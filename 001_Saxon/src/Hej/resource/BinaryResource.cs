namespace Saxon.Hej.resource
{
    using System;
    using System.Text;
    using Saxon.Hej.trans;

    /// <summary>Conversion between the bytes of a binary resource and text in a named encoding.</summary>
    public class BinaryResource
    {
        private static Encoding strict(string encoding)
        {
            try
            {
                return Encoding.GetEncoding(encoding, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unsupported encoding " + encoding);
            }
        }

        /// <summary>The text that the bytes from offset (length of them) encode; a byte sequence the encoding cannot decode is an error.</summary>
        public static string decode(byte[] bytes, int offset, int length, string encoding)
        {
            Encoding e = strict(encoding);
            try
            {
                return e.GetString(bytes, offset, length);
            }
            catch (DecoderFallbackException ex)
            {
                throw new XPathException("Failed to decode the bytes as " + encoding + ": " + ex.Message);
            }
        }

        /// <summary>The bytes encoding the text; a character the encoding cannot represent is an error.</summary>
        public static byte[] encode(string text, string encoding)
        {
            Encoding e = strict(encoding);
            try
            {
                return e.GetBytes(text);
            }
            catch (EncoderFallbackException ex)
            {
                throw new XPathException("Failed to encode the string as " + encoding + ": " + ex.Message);
            }
        }
    }
}
