
/*
 * Passes every event to the next receiver and tees a second copy to a discarding Sink, or, between
 * activate and deactivate, to a TinyBuilder that builds a tree of the content alongside.
 * markAncestorNodesUntyped then edits type annotations in that tree.
 */
namespace Saxon.Eej.ee.validate
{
    public class AssertionTreeBuilder : Hej.@event.TeeOutputter
    {
        private readonly Hej.@event.Sink sink;
        private readonly bool retainComments;
        private Hej.tree.tiny.TinyBuilder builder;

        public AssertionTreeBuilder(Hej.@event.Receiver next, bool retainComments)
            : base(next, new Hej.@event.Sink(next.getPipelineConfiguration()))
        {
            // The Sink made in the constructor is kept so that deactivate can restore it as the
            // second destination.
            sink = (Hej.@event.Sink)getSecondDestination();
            this.retainComments = retainComments;
        }

        public void activate(/*@NotNull*/ Hej.tree.tiny.TinyBuilder builder)
        {
            this.builder = builder;
            Hej.@event.Receiver target;
            if (!retainComments)
            {
                target = new Hej.@event.CommentStripper(builder);
            }
            else {
                target = builder;
            }

            setSecondDestination(target);
        }

        public void deactivate()
        {
            // With builder null, markAncestorNodesUntyped does nothing until the next activate.
            builder = null;
            setSecondDestination(sink);
        }

        internal void markAncestorNodesUntyped()
        {
            if (builder != null)
            {
                Hej.tree.tiny.TinyTree tinyTree = builder.getTree();
                // The highest node number is the node added last, so walking its parents reaches
                // every ancestor.
                Hej.tree.tiny.TinyNodeImpl ancestor = (Hej.tree.tiny.TinyNodeImpl)tinyTree.getNode(tinyTree.getNumberOfNodes() - 1);
                Hej.type.SchemaType[] types = tinyTree.getTypeArray();
                // A tree without a type array holds no annotations, so nothing is marked.
                if (types != null)
                {
                    while (ancestor != null)
                    {
                        types[ancestor.getNodeNumber()] = Hej.type.AnyType.INSTANCE;
                        ancestor = (Hej.tree.tiny.TinyNodeImpl)ancestor.getParent();

                    }
                }
            }
        }
    }
}
