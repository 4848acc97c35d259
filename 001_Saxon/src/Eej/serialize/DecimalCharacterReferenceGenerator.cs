using Saxon.Hej.str;
using Saxon.Hej.serialize;

namespace Saxon.Eej.serialize
{

	/// <summary>
	/// Generates outputs characters as decimal character references like &amp;#233;
	/// </summary>
	public class DecimalCharacterReferenceGenerator : CharacterReferenceGenerator
	{

		/// <summary>
		/// Private constructor: THE_INSTANCE is the only instance. The generator holds no state, so
		/// one instance serves every emitter.
		/// </summary>
		private DecimalCharacterReferenceGenerator()
		{
		}

		/// <summary>
		/// Outputs a character as a decimal character reference like &amp;#233;
		/// </summary>
		/// <param name="charval"> the character to be written as a character reference. </param>
		/// <param name="writer"> Writer to output the character reference </param>

		public void outputCharacterReference(int charval, UnicodeWriter writer)
		{
			// charval is a full code point, so 233 writes "&#233;" and 128512 writes "&#128512;",
			// one reference, not two surrogates.
			writer.writeCodePoint('&');
			writer.writeCodePoint('#');
			writer.write(charval.ToString());
			writer.writeCodePoint(';');
		}

		/// <summary>
		/// The singleton instance of this class
		/// </summary>

		public static readonly DecimalCharacterReferenceGenerator THE_INSTANCE = new DecimalCharacterReferenceGenerator();
	}

}
