namespace Saxon.Hej.s9api
{
    using System.Collections.Generic;
    using Saxon.Api;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.tiny;

    /// <summary>
    /// A loaded stylesheet, run in the XSLT 3.0 style: stylesheet parameters and a global context
    /// item are set once, then templates are applied to any value, or a named template is called,
    /// any number of times.
    /// </summary>
    public class Xslt30Transformer : AbstractXsltTransformer
    {
        private bool parametersSet;

        internal Xslt30Transformer(Processor processor, XsltController controller) : base(processor, controller)
        {
        }

        /// <summary>Supply the stylesheet parameters; this may be done only once, before the first transformation.</summary>
        public void setStylesheetParameters(IDictionary<QName, Saxon.Api.XdmValue> parameters)
        {
            if (parametersSet)
            {
                throw new SaxonApiException("The stylesheet parameters have already been set");
            }
            GlobalParameterSet set = new GlobalParameterSet();
            foreach (KeyValuePair<QName, Saxon.Api.XdmValue> p in parameters)
            {
                set.put(p.Key.GetStructuredQName(), p.Value.Unwrap());
            }
            try
            {
                controller.initializeController(set);
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
            parametersSet = true;
        }

        /// <summary>Apply templates to a source document, which also becomes the global context item unless one is set.</summary>
        public void applyTemplates(Source source, Destination destination)
        {
            run(destination, @out =>
            {
                if (isStreamed(source))
                {
                    prepare();
                    controller.applyStreamingTemplates(source, stripping, @out);
                    return;
                }
                NodeInfo doc = buildSource(source);
                if (controller.getGlobalContextItem() == null)
                {
                    controller.setGlobalContextItem(doc);
                }
                prepare();
                controller.applyTemplates(doc, @out);
            });
        }

        /// <summary>Call the named template (xsl:initial-template if the name is null).</summary>
        public void callTemplate(QName templateName, Destination destination)
        {
            run(destination, @out =>
            {
                prepare();
                callTemplate(templateName, @out);
            });
        }

        /// <summary>
        /// A destination taking a document which, once complete, has templates applied to it, the
        /// result going to the final destination.
        /// </summary>
        public Destination asDocumentDestination(Destination finalDestination) => new DocumentDestination(this, finalDestination);

        private void prepare()
        {
            if (!parametersSet)
            {
                controller.initializeController(new GlobalParameterSet());
                parametersSet = true;
            }
        }

        private class DocumentDestination : AbstractDestination
        {
            private readonly Xslt30Transformer transformer;
            private readonly Destination finalDestination;

            public DocumentDestination(Xslt30Transformer transformer, Destination finalDestination)
            {
                this.transformer = transformer;
                this.finalDestination = finalDestination;
            }

            public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
            {
                TinyBuilder builder = new TinyBuilder(pipe);
                return new XsltTransformer.CompletionReceiver(transformer.stripping(builder), () => transformer.applyTemplates(builder.getCurrentRoot(), finalDestination));
            }

            public override void close()
            {
                finalDestination.close();
            }
        }
    }
}
