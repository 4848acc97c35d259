namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// A code representing the capability of an expression with respect to
    /// stepping forwards and backwards through a document represented as a stream
    /// <ol><li>MOTIONLESS: the expression does not move upwards or downwards (with respect
    /// to document nesting) and does not step sideways. Examples: ".", "position()",
    /// or "string(.[. &lt;&lt; root()/*[1]])".  This property is really a consequence
    /// of more fundamental motion properties.</li>
    /// <li>CONSUMING: The expression is consuming with respect to the containing element,
    /// in the sense that it can visit ancestor elements up to and including the element
    /// that is the context of the stylesheet construct hosting the expression; it can
    /// consume the whole subtree of that element but not beyond.</li>
    /// <li>FREE_RANGING: The expression is free-ranging with respect to the containing element,
    /// in the sense that it can visit any node in the subtree rooted at a parent document-node,
    /// but cannot navigate outside the containing document.
    /// </li></ol>
    /// </summary>
    public enum Sweep
    {
        /**
         * Motionless: the expression does not move upwards or downwards (with respect
         * to document nesting) and does not step sideways. Examples: ".", "position()",
         * or "string(.[. &lt;&lt; root()/*[1]])". This property is really a consequence
         * of more fundamental motion properties. 
         */
        MOTIONLESS,
        /** Inspection: the expression looks only at the node itself (its name and attributes), not at its content. */
        INSPECTION,
        /**
         * Consuming: The expression is consuming with respect to the containing element,
         * in the sense that it can visit ancestor elements up to and including the element
         * that is the context of the stylesheet, can consume the whole subtree of that element,
         * but cannot navigate beyond (following::x or preceding::x).
         */
        CONSUMING,
        /**
         * Free-ranging; the expression is free-ranging with respect to the containing element,
         * in the sense that it can visit any node in the subtree rooted at a parent document-node,
         * but cannot navigate outside the containing document.
         */
        FREE_RANGING
    };
}
