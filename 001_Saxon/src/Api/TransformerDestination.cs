/*
 * Makes an XSLT 3.0 transformer act as a destination: content written here is sent as a document
 * into that transformer, whose result goes to the final destination.
 */
using System;
using Saxon.Hej.trans;
using Action = Saxon.Hej.s9api.Action;
using Destination = Saxon.Hej.s9api.Destination;

namespace Saxon.Api
{

    internal class TransformerDestination : IDestination {

        private readonly Destination wrappedDestination;

        internal TransformerDestination(Xslt30Transformer xslt30Transformer, IDestination finalDestination) {
            this.wrappedDestination = xslt30Transformer.GetUnderlyingXslt30Transformer.asDocumentDestination(finalDestination.UnderlyingDestination);
        }

        Destination IDestination.UnderlyingDestination => wrappedDestination;

        public void OnClose(System.Action action) {
            // The .NET delegate is wrapped in the underlying Action type so that the underlying
            // destination runs it when it closes.
            wrappedDestination.onClose(new Action(action.Invoke));
        }
    }
}
