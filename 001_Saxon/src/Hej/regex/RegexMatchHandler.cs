namespace Saxon.Hej.regex
{
    using Saxon.Hej.str;

    /// <summary>Receives the structure of a regex match: its text and the boundaries of its captured groups.</summary>
    public interface RegexMatchHandler
    {
        void characters(UnicodeString s);

        void onGroupStart(int groupNumber);

        void onGroupEnd(int groupNumber);
    }
}
