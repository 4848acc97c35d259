namespace Saxon.Hej.str
{
    /// <summary>Base class for consumers of strings, which supply what to do with each piece.</summary>
    public abstract class AbstractUniStringConsumer : UniStringConsumer
    {
        public abstract UniStringConsumer accept(UnicodeString chars);
    }
}
