namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// Builds a document from the events it is sent and, when closed, transforms it with a
    /// controller: the document is the global context item and the initial match selection, and
    /// the principal result goes to the destination.
    /// </summary>
    public class TransformerReceiver : ProxyReceiver
    {
        private readonly XsltController controller;
        private readonly Builder builder;
        private Receiver destination;

        public TransformerReceiver(Controller controller) : this((XsltController)controller, controller.makeBuilder())
        {
        }

        private TransformerReceiver(XsltController controller, Builder builder) : base(builder)
        {
            this.controller = controller;
            this.builder = builder;
        }

        /// <summary>Where the result of the transformation is sent.</summary>
        public void setDestination(Receiver destination)
        {
            this.destination = destination;
        }

        public override void close()
        {
            nextReceiver.close();
            NodeInfo doc = builder.getCurrentRoot();
            controller.setGlobalContextItem(doc);
            controller.applyTemplates(doc, destination);
        }
    }
}
