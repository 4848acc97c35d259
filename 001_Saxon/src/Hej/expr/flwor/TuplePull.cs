namespace Saxon.Hej.expr.flwor
{
    /// <summary>
    /// A stream of tuples read by pulling: each call moves to the next tuple and binds its variables in the
    /// stack frame of the context.
    /// </summary>
    public abstract class TuplePull
    {
        /// <summary>Move to the next tuple, binding its variables; false when there are no more.</summary>
        public abstract bool nextTuple(XPathContext context);
    }
}
