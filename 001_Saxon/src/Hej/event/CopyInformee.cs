using Saxon.Hej.om;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A <c>CopyInformee</c> is notified of each element node encountered while a tree is being copied.
    /// </summary>
    public interface CopyInformee
    {
        /// <summary>
        /// Notify an element node that is being copied
        /// </summary>
        /// <param name="element">the element node</param>
        /// <returns>a value associated with the element</returns>
        object notifyElementNode(NodeInfo element);
    }
}
