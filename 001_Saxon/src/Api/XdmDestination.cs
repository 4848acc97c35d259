namespace Saxon.Api
{
    using System;
    using Destination = Saxon.Hej.s9api.Destination;

    /// <summary>A destination that builds the result as a document in memory, read through <see cref="XdmNode"/>.</summary>
    public class XdmDestination : IDestination
    {
        private readonly Saxon.Hej.s9api.XdmDestination destination = new Saxon.Hej.s9api.XdmDestination();
        private Uri baseUri;

        /// <summary>The base URI of the document to be built.</summary>
        public Uri BaseUri
        {
            get => baseUri;
            set
            {
                baseUri = value;
                destination.setBaseURI(value?.ToString());
            }
        }

        /// <summary>The document node of the tree built, or null before anything has been written.</summary>
        public XdmNode XdmNode
        {
            get
            {
                Saxon.Hej.om.NodeInfo node = destination.getXdmNode();
                return node == null ? null : new XdmNode(node);
            }
        }

        public Destination UnderlyingDestination => destination;

        public void OnClose(System.Action action) => destination.onClose(new Saxon.Hej.s9api.Action(action.Invoke));
    }
}
