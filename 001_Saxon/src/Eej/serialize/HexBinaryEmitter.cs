using Saxon.Hej.str;
using Saxon.Hej.@event;
using Saxon.Hej.serialize;
using Saxon.Hej.value;

using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// This <b>Emitter</b> provides a minimal serialization method (hexbinary), which extracts text 
    /// node children and decodes them into bytes using hexadecimal encoding.
    /// </summary>

    public class HexBinaryEmitter : BinaryEmitter
	{

		public HexBinaryEmitter(StreamResult stream, PipelineConfiguration pipe) : base(stream, pipe)
		{
		}

		/// <summary>
		/// Method to decode a character string into a sequence of binary bytes. Note that whitespace
		/// removal is applied to the input string before calling this method.
		/// </summary>

		protected internal override byte[] textNodeToBinary(UnicodeString chars)
		{
			// Leading and trailing whitespace is removed before decoding, so " 0aff\n" decodes to
			// the two bytes 0x0A and 0xFF.
			HexBinaryValue v = new HexBinaryValue(Whitespace.trim(chars));
			return v.getBinaryValue();
		}

	}

}
