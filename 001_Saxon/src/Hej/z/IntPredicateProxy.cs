namespace Saxon.Hej.z
{
    /// <summary>A test applied to an int, such as whether a code point is a valid XML character.</summary>
    public interface IntPredicateProxy
    {
        bool test(int value);
    }
}
