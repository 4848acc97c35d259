namespace Saxon.Hej.@event
{
    /// <summary>Sequence normalization with no item separator: a space goes between adjacent atomic values.</summary>
    public class SequenceNormalizerWithSpaceSeparator : SequenceNormalizer
    {
        public SequenceNormalizerWithSpaceSeparator(Receiver next) : base(next, null)
        {
        }
    }
}
