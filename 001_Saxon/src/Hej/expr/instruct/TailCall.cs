namespace Saxon.Hej.expr.instruct
{
    /// <summary>
    /// A unit of deferred work returned by an instruction instead of being done inside it, so that
    /// deep recursion (a template calling itself last) runs as a loop instead of growing the stack.
    /// </summary>
    public interface TailCall
    {
        /// <summary>Do the work; returns a further tail call, or null when there is none.</summary>
        TailCall processLeavingTail();
    }
}
