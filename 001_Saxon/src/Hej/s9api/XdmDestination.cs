namespace Saxon.Hej.s9api
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.tree.tiny;

    /// <summary>A destination that builds a tree in memory from what it receives; the result is read as a node once the output is complete.</summary>
    public class XdmDestination : AbstractDestination
    {
        private string baseURI;
        private Builder builder;

        /// <summary>Set the base URI of the document built.</summary>
        public void setBaseURI(string uri)
        {
            baseURI = uri;
        }

        public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            builder = new TinyBuilder(pipe);
            if (baseURI != null)
            {
                builder.setSystemId(baseURI);
                builder.setBaseURI(baseURI);
            }
            return new TreeReceiver(builder);
        }

        /// <summary>The root of the tree built, or null if nothing has been written yet.</summary>
        public NodeInfo getXdmNode() => builder?.getCurrentRoot();

        public override void close()
        {
        }
    }
}
