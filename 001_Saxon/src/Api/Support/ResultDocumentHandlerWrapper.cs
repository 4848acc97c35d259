namespace Saxon.Api.Support
{
    using System;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.serialize;
    using Destination = Saxon.Hej.s9api.Destination;

    /// <summary>
    /// An engine result-document resolver asking a user's <see cref="ResultDocumentHandler"/> for the
    /// destination of each xsl:result-document; the destination is closed when the document is complete.
    /// </summary>
    internal class ResultDocumentHandlerWrapper : ResultDocumentResolver
    {
        private readonly ResultDocumentHandler handler;
        private readonly PipelineConfiguration pipe;

        public ResultDocumentHandlerWrapper(ResultDocumentHandler handler, PipelineConfiguration pipe)
        {
            this.handler = handler;
            this.pipe = pipe;
        }

        public Receiver resolve(XPathContext context, string href, string baseUri, SerializationProperties properties)
        {
            // A null base URI is passed on as null, because new Uri(null) would throw.
            Destination destination = handler(href, baseUri == null ? null : new Uri(baseUri)).UnderlyingDestination;
            // The wrapper exists so the destination learns when the engine has finished writing
            // this result document.
            return new ClosingReceiver(destination.getReceiver(pipe, properties), destination);
        }

        private class ClosingReceiver : ProxyReceiver
        {
            private readonly Destination destination;

            public ClosingReceiver(Receiver next, Destination destination) : base(next)
            {
                this.destination = destination;
            }

            public override void close()
            {
                // The downstream receiver closes first so all output has reached the destination
                // before it is closed and its listeners notified.
                base.close();
                destination.closeAndNotify();
            }
        }
    }
}
