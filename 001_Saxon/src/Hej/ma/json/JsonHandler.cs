namespace Saxon.Hej.ma.json
{
    using Saxon.Hej.om;

    /// <summary>
    /// Receives the structure of JSON text from a <see cref="JsonParser"/> and builds a result from it.
    /// Strings and keys arrive converted by the parse options; escaped says they hold JSON escape sequences.
    /// </summary>
    public interface JsonHandler
    {
        void startArray();

        void endArray();

        void startMap();

        void endMap();

        /// <summary>The key of the next map entry.</summary>
        void setKey(string key, bool escaped);

        void writeString(string value, bool escaped);

        /// <summary>A number, as written in the JSON text and as an xs:double.</summary>
        void writeNumeric(string lexical, double value);

        void writeBoolean(bool value);

        void writeNull();

        /// <summary>The result built from the whole text: null when it is the empty sequence.</summary>
        Item getResult();
    }
}
