namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;

    /// <summary>A node used as a Source: delivering it sends a copy of the node and its subtree.</summary>
    public class NodeSource : ActiveSource
    {
        private readonly NodeInfo node;
        private string systemId;

        public NodeSource(NodeInfo node)
        {
            this.node = node;
            systemId = node.getSystemId();
        }

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        /// <summary>Type annotations are copied only when the options ask to preserve them.</summary>
        public void deliver(Receiver receiver, ParseOptions options)
        {
            int copyOptions = CopyOptions.ALL_NAMESPACES;
            if (options != null && options.getSchemaValidationMode() == Validation.PRESERVE)
            {
                copyOptions |= CopyOptions.TYPE_ANNOTATIONS;
            }
            receiver.open();
            node.copy(receiver, copyOptions, Loc.NONE);
            receiver.close();
        }
    }
}
