namespace Saxon.Hej.trans
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>A message produced by xsl:message (or xsl:assert): its content as a document node, its error code, and whether it ends the transformation.</summary>
    public class Message
    {
        private readonly NodeInfo content;
        private readonly StructuredQName errorCode;
        private readonly bool terminate;
        private readonly Location location;

        public Message(NodeInfo content, StructuredQName errorCode, bool terminate, Location location)
        {
            this.content = content;
            this.errorCode = errorCode;
            this.terminate = terminate;
            this.location = location;
        }

        /// <summary>The content of the message, as a document node.</summary>
        public NodeInfo getContent() => content;

        public string getStringValue() => content.getStringValue();

        public StructuredQName getErrorCode() => errorCode;

        public Location getLocation() => location;

        public override string ToString() => getStringValue();
    }
}
