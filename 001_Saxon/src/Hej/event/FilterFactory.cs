namespace Saxon.Hej.@event
{
    /// <summary>
    /// Creates a filter to be inserted in a pipeline in front of the supplied <c>Receiver</c>.
    /// </summary>
    /// <param name="next">the next receiver in the pipeline</param>
    /// <returns>the receiver acting as the filter</returns>
    public delegate Receiver FilterFactory(Receiver next);
}
