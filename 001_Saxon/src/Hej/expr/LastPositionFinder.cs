namespace Saxon.Hej.expr
{
    /// <summary>An iterator that can tell the length of its sequence (the value of <c>last()</c>) without reading it.</summary>
    public interface LastPositionFinder
    {
        /// <summary>True if <c>getLength()</c> can be called on this iterator.</summary>
        bool supportsGetLength();

        /// <summary>The number of items in the whole sequence, whatever the position of the iterator.</summary>
        int getLength();
    }
}
