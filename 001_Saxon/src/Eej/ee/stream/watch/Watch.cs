using System;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Type = System.Type;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// A Watch registers an interest in a particular set of internal nodes, and writes the selected nodes to
    /// an output destination (typically an {@link ItemFeed})
    /// </summary>
    public interface Watch
    {
        /**
     * Test whether this Watch is interested in a given node
     * @param node the node to be tested
     * @param context the dynamic evaluation context
     * @return true if the node is of interest to this watch, which means it
     * can be written to the output watch
     */

        bool matchesNode(FleetingNode node, XPathContext context);

        /**
         * Test whether this watch is interested in nodes of a particular kind (such as element nodes,
         * or attribute nodes). This method is generally accurate in what it returns; a true result
         * indicates that one may exist (and then {@link #matchesNode(FleetingNode, XPathContext)} must
         * be called for that node); a false result means no nodes of that kind will be handled.
         * @param kind the kind of node being tested
         * @return true if the watch may be interested in such a node; false if it definitely is not
         */

        bool matchesNodesOfKind(UType kind);

        /**
         * Set the pipeline configuration to be used. Overrides the configuration setting
         * in the PipelineConfiguration class passed to the open method
         * @param pipe the pipeline configuration, containing information about settings
         * such as the configuration, error reporting, and recovery policy
         */

        void setPipelineConfiguration(PipelineConfiguration pipe);

        /**
         * Get the pipeline configuration to be used.
         * @return pipe the pipeline configuration, containing information about settings
         * such as the configuration, error reporting, and recovery policy.
         */

        PipelineConfiguration getPipelineConfiguration();

        /**
         * Set the NamespaceResolver used for reporting on namespaces of elements encountered in the stream
         * @param resolver a NamespaceResolver used to resolve namespace prefixes; Note that QName values
         * returned during the selection process are liable to contain namespace prefixes, which munst
         * be resolved using this NamespaceResolver
         */

        void setNamespaceResolver(NamespaceResolver resolver);

        /**
         * Get the NamespaceResolver used for reporting on namespaces of elements encountered in the stream
         * @return the NamespaceResolver
         */

        NamespaceResolver getNamespaceResolver();

        /**
         * Set an anchor node other than the root node for resolving anchor-relative paths in the expression
         * @param anchor the anchor node, example {@code .} in the XPath expression {@code .//child::A/child::B}
         */

        void setAnchorNode(FleetingParentNode anchor);
        /**
         * Get an anchor node other than the root node for resolving anchor-relative paths in the expression
         * @return the anchor node, if it exists.

         */

        FleetingParentNode getAnchorNode();

        /**
         * Set the pipeline that is the recipient of selected nodes. This method must be called
         * before the first call on exportNode, and should not be called again unless the Terminator
         * is first notified in a call on close().
         * @param terminator the terminator to handle receipt of a Closing event to signal the end of a sequence
         */

        void open(Terminator terminator);

        /**
         * Notify the start of a selected target element. This is a hook for protocol-specific
         * processing: the call is equivalent to a call on startElement preceded by any
         * actions that can appropriately be performed at that point. For example, TinyBuilder
         * uses this as the point to add a root node and document node to the tree.
         * @param node The node selected by the Watch. Normally, but not always, this will be
         * the node for which the Watch was registered
         * @param locationId the location of the instruction in the stylesheet tree
         * @return the Receiver that will be fed with the contents of the target element. Nodes
         * returned to this Receiver in response to calls will be attached to the currently
         * selected element. This may or may not be the same node as that returned by
         * getCurrentParent.
         */

        Receiver startSelectedParentNode(
                                 FleetingParentNode node,
                                 Location locationId);

        /**
         * Notify the end of a selected target element
         * @param locationId the location of the instruction in the stylesheet tree
         */

        void endSelectedParentNode(Location locationId);

        /**
         * Process a selected item
         * @param item the selected item (the item is assumed to have no parent). This
         * will either be a node with associated pending update actions, or an updating
         * function bound to the arguments that it will need to perform the update operation.
         */

        void processItem(Item item);

        /**
         * Notify the end of the document/sequence
         */

        void close();
    }
    /**
     * Functional interface providing methods to populate the member variables of a Watch (such as the NamePool)
     */
    public delegate Trigger WatchMaker(WatchManager watchManager, ItemFeed @out, XPathContext context);
}
