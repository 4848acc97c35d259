namespace Saxon.Hej.om
{
    using System;

    /// <summary>A <see cref="NodePredicate"/> that applies a delegate.</summary>
    public class NodePredicateLambda : NodePredicate
    {
        private readonly Func<GNode, bool> predicate;

        private NodePredicateLambda(Func<GNode, bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <summary>
        /// The delegate is not checked here, so a null one fails only when test is called.
        /// </summary>
        public static NodePredicateLambda of(Func<GNode, bool> predicate)
        {
            return new NodePredicateLambda(predicate);
        }

        public bool test(GNode node)
        {
            return predicate(node);
        }
    }
}
