namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>
    /// The list of update actions collected while an updating expression is evaluated; they are applied
    /// together once evaluation has finished.
    /// </summary>
    public interface PendingUpdateList
    {
        /// <summary>Apply the pending updates, revalidating the changed trees according to the validation mode.</summary>
        void apply(XPathContext context, int validationMode);

        /// <summary>Add the storing of a node at a URI (fn:put), raising XUDY0031 if another put has the same URI.</summary>
        void addPutAction(NodeInfo node, string uri, Expression originator);

        /// <summary>The roots of the trees that the pending updates change.</summary>
        ISet<MutableNodeInfo> getAffectedTrees();
    }
}
