namespace Saxon.Hej.om
{
    /// <summary>The broad kind of an item.</summary>
    public enum Genre
    {
        ANY,
        ATOMIC,
        XNODE,
        JNODE,
        FUNCTION,
        MAP,
        ARRAY,
        EXTERNAL
    }
}
