namespace Saxon.Hej.type
{
    /// <summary>The node kinds of the data model, as returned by <c>NodeInfo.getNodeKind()</c>.</summary>
    public static class Type
    {
        /// <summary>Any kind of node: used where a node kind is required but not constrained.</summary>
        public const int NODE = 0;
        public const int ELEMENT = 1;
        public const int ATTRIBUTE = 2;
        public const int TEXT = 3;
        public const int PROCESSING_INSTRUCTION = 7;
        public const int COMMENT = 8;
        public const int DOCUMENT = 9;
        public const int NAMESPACE = 13;
    }
}
