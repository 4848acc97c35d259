namespace Saxon.Hej.z
{
    /// <summary>An iterator over a sequence of unboxed ints.</summary>
    public interface IntIterator
    {
        bool hasNext();

        int next();
    }
}
