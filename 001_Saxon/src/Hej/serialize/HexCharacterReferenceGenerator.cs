namespace Saxon.Hej.serialize
{
    using Saxon.Hej.str;

    /// <summary>Writes character references in hexadecimal, for example <c>&amp;#xA0;</c>.</summary>
    public class HexCharacterReferenceGenerator : CharacterReferenceGenerator
    {
        public static readonly HexCharacterReferenceGenerator THE_INSTANCE = new HexCharacterReferenceGenerator();

        private HexCharacterReferenceGenerator()
        {
        }

        public void outputCharacterReference(int charval, UnicodeWriter writer)
        {
            writer.write("&#x");
            // The reference uses upper-case hexadecimal with no leading zeros: 160 gives &#xA0;.
            writer.write(charval.ToString("X"));
            writer.writeCodePoint(';');
        }
    }
}
