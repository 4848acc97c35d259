namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;

    /// <summary>
    /// A filter placed in front of a tree builder that can identify the node built for the next
    /// event, so that a caller can locate a node in the tree while it is being built.
    /// </summary>
    public abstract class BuilderMonitor : ProxyReceiver
    {
        protected BuilderMonitor(Receiver next) : base(next)
        {
        }

        /// <summary>Note that the next event of the given node kind is to be recorded.</summary>
        public abstract void markNextNode(int nodeKind);

        /// <summary>The node built for the marked event.</summary>
        public abstract NodeInfo getMarkedNode();
    }
}
