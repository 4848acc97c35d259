namespace Saxon.Hej.serialize
{
    using Saxon.Hej.str;

    /// <summary>Writes a character reference for a character that cannot be written as itself.</summary>
    public interface CharacterReferenceGenerator
    {
        void outputCharacterReference(int charval, UnicodeWriter writer);
    }
}
