using System;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Properties = Saxon.Ejava.util.Properties;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// For saxon:recognize-binary on the text method: a processing instruction named hex or b64,
    /// optionally followed by ".encoding" (as in <c>&lt;?hex.iso-8859-1 A3?&gt;</c>), has its data
    /// decoded to octets, which are read as characters in that encoding (by default the output
    /// encoding) and written as text. Other events pass through.
    /// </summary>
    public class BinaryTextDecoder : ProxyReceiver
    {
        private readonly string outputEncoding;

        public BinaryTextDecoder(Receiver next, Properties details) : base(next)
        {
            outputEncoding = details.getProperty("encoding") ?? "UTF-8";
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            int dot = target.IndexOf('.');
            string kind = dot < 0 ? target : target.Substring(0, dot);
            if (kind != "hex" && kind != "b64")
            {
                base.processingInstruction(target, data, locationId, properties);
                return;
            }
            string encoding = dot < 0 ? outputEncoding : target.Substring(dot + 1);
            byte[] octets;
            try
            {
                string text = data.ToString().Trim();
                octets = kind == "hex" ? Convert.FromHexString(text) : Convert.FromBase64String(text);
            }
            catch (FormatException e)
            {
                throw new XPathException("Invalid " + kind + " data in processing instruction: " + e.Message, e);
            }
            nextReceiver.characters(StringView.of(CharacterSet.getEncoding(encoding).GetString(octets)), locationId, properties);
        }
    }
}
