namespace Saxon.Hej.@event
{
    /// <summary>
    /// <c>Abortable</c> defines an optional capability for a Receiver to terminate
    /// prematurely on demand by calling the <c>abort</c> method in the <c>Receiver</c> interface.
    /// </summary>
    public interface Abortable
    {

        /// <summary>
        /// Request that the <c>Receiver</c> terminates prematurely, typically because the result
        /// that is being constructed is no longer needed.
        /// </summary>
        /// <remarks>
        /// The call is ignored if the <c>Receiver</c> does not support premature abort, or if it
        /// has already terminated. But it <is>not</is> ignored simply because the <c>Receiver</c> has
        /// not yet terminated normally: it might be the case that <c>abort()</c> is used to indicate
        /// that no further input is required, and that any further attempt to call a method on the
        /// <c>Receiver</c> would result in an exception.
        /// </remarks>
        void abort();
    }
}
