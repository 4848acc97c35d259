using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.@om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Base for watches: holds the pipeline configuration and namespace resolver, and gives empty
    /// defaults for the open, processItem and close lifecycle.
    /// </summary>
    public abstract class AbstractWatch:Watch
    {
        private PipelineConfiguration pipe;
        private NamespaceResolver namespaceResolver;

        /// <summary>
        /// The pipeline is stored as given; this class never sets it itself.
        /// </summary>
        public void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            this.pipe = pipe;
        }

        public PipelineConfiguration getPipelineConfiguration() {
            return this.pipe;
        }

        public void setNamespaceResolver(NamespaceResolver resolver)
        {
            this.namespaceResolver = resolver;
        }

        public NamespaceResolver getNamespaceResolver() {
            return this.namespaceResolver;
        }

        /**
         * This method is called before any nodes are sent to processItem().
         * It gives the implementation the opportunity to call the terminator's watch() method, to notify the
         * TerminationManager that matches can be expected. Note this method may be called more than once,
         * but not while nodes are streaming.
         *
         * @param terminator: The TerminationManager responsible for coordinating availability of streaming results
         * as soon as possible, while respecting the declared order of declarations.
         */

        public virtual void open(Terminator terminator) {
        }

        public abstract bool matchesNode(FleetingNode node, XPathContext context);

        public abstract bool matchesNodesOfKind(UType kind);

        public abstract void setAnchorNode(FleetingParentNode anchor);

        public abstract FleetingParentNode getAnchorNode();

        public abstract Receiver startSelectedParentNode(FleetingParentNode node, Location locationId);

        public abstract void endSelectedParentNode(Location locationId);

        /**
         * Process an item matched by the approved downstream watch.
         *
         * @param item the item within a node that has been matched by the downstream watchers, note that
         *             this may either be a fleeting node or it could be a child item, i.e. an attribute node or
         *             a descendant.
         *
         *             In general all items matched are fleeting and need to be converted to a persistent node (via item.snapshot();
         *             In the case of a match to a subnode of a node already matched the original node will give a best match and so should be persisted immediately, this is indicated
         *             in the persistent() api call.
         * @throws XPathException
         */

        public virtual void processItem(Item item) {
        }

        /**
         * This method is called after all nodes on the current document have been sent to processItem().
         * It gives the implemented the opportunity to trigger evaluation of any associated variables,
         * and then to call the terminator's transition method, to indicate that items can be propagated
         * in order as soon as as possible.
         *
        */
        public virtual void close() {
        }
    }
}
