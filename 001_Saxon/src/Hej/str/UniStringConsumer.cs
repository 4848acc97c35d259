namespace Saxon.Hej.str
{
    /// <summary>Something that strings can be passed to, one piece at a time.</summary>
    public interface UniStringConsumer
    {
        /// <summary>Takes the next piece; returns this consumer so calls can be chained.</summary>
        UniStringConsumer accept(UnicodeString chars);
    }
}
