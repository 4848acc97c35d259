namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// Represents the movements allowed downwards over
    /// a stream of nodes.
    /// </summary>
    public enum Posture
    {
        /// <summary>
        /// Used when the posture has not been determined.
        /// </summary>
        UNKNOWN,
        /**
         * Streaming is allowed only at the top level i.e. the context node is the
         * document node, and any element or text node may be streamed
         */
        GROUNDED,
        /**
         * Streaming is allowed only at depth not exceeding one: the context node is the document
         * node or a top-level element node, and the node being streamed is either a top-level element
         * or a child of the document node.
         */
        CLIMBING,
        /**
         * Streaming is allowed only at depth not exceeding two: the context node is the document node,
         * a top-level element node, or a child of the document node, and the node in the sequence may
         * be a child element node, grandchild node, or text node
         */
        STRIDING,

        /**
         * Streaming is allowed only in "consuming" mode: ie. within the subtree rooted at
         * a given element node, accessing only descendant nodes of that element, and not navigating upwards
         * from that element in the tree. If the node selected in mode CLIMBING or STRIDING is an element,
         * then the whole subtree rooted at that element may be consumed (subject to EE 19.5). Elements
         * within that subtree may be freely navigated. For example xsl:key select="descendant::x" or
         * xsl:key select="descendant::x/following-sibling::y" are streamable in mode CRAWLING.
         */
        CRAWLING,

        /**
         * Streaming is allowed free-range over the tree without consuming it. Selected nodes must be
         * free-ranging throughout the tree; at no point can a previously-selected node be revisited (not
         * even an ancestor)
         */
        ROAMING
    }
}
