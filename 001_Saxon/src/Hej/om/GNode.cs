namespace Saxon.Hej.om
{
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;

    /// <summary>A node in a tree of any kind: the common part of XML nodes and other tree nodes.</summary>
    /// <remarks>
    /// Each axis method returns the nodes on that axis that satisfy the predicate (all of them if it is
    /// null), in document order for forward axes and in reverse document order for reverse axes.
    /// </remarks>
    public interface GNode : Item
    {
        /// <summary>The kind of node, as one of the node kind constants of <c>Saxon.Hej.type.Type</c>.</summary>
        int getNodeKind();

        /// <summary>The parent node, or null for a root.</summary>
        GNode getParent();

        /// <summary>Negative, zero or positive as this node precedes, is, or follows the other in document order.</summary>
        int compareOrder(GNode other);

        SequenceIterator iterateChildAxis(NodePredicate predicate);

        SequenceIterator iterateDescendantAxis(NodePredicate predicate);

        SequenceIterator iterateFollowingAxis(NodePredicate predicate);

        SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate);

        SequenceIterator iteratePrecedingAxis(NodePredicate predicate);

        SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate);

        SequenceIterator iterateAncestorAxis(NodePredicate predicate) =>
            Navigator.filter(new IncrementalIterator(this, n => n.getParent()), predicate);

        SequenceIterator iterateAncestorOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iterateAncestorAxis(predicate), predicate);

        SequenceIterator iterateDescendantOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iterateDescendantAxis(predicate), predicate);

        SequenceIterator iterateFollowingOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iterateFollowingAxis(predicate), predicate);

        SequenceIterator iterateFollowingSiblingOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iterateFollowingSiblingAxis(predicate), predicate);

        SequenceIterator iteratePrecedingOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iteratePrecedingAxis(predicate), predicate);

        SequenceIterator iteratePrecedingSiblingOrSelfAxis(NodePredicate predicate) =>
            Navigator.orSelf(this, iteratePrecedingSiblingAxis(predicate), predicate);

        SequenceIterator iterateParentAxis(NodePredicate predicate) => Navigator.filteredSingleton(getParent(), predicate);

        SequenceIterator iterateSelfAxis(NodePredicate predicate) => Navigator.filteredSingleton(this, predicate);
    }
}
