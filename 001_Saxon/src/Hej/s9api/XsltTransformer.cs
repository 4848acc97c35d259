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
    /// A loaded stylesheet, run in the XSLT 2.0 style: a source document (or context node), the
    /// stylesheet parameters, an initial mode or named template, and one destination. It is itself a
    /// destination: a document written to it is transformed when it is complete.
    /// </summary>
    public class XsltTransformer : AbstractXsltTransformer, Destination
    {
        private readonly GlobalParameterSet parameters = new GlobalParameterSet();
        private readonly List<Action> closeActions = new List<Action>();
        private Source source;
        private XdmNode initialContextNode;
        private QName initialTemplate;
        private Destination destination;

        internal XsltTransformer(Processor processor, XsltController controller) : base(processor, controller)
        {
            string template = controller.getConfiguration().getConfigurationProperty(lib.Feature<string>.XSLT_INITIAL_TEMPLATE);
            initialTemplate = template == null ? null : new QName(StructuredQName.fromClarkName(template));
        }

        /// <summary>Set the node to which templates are first applied; it is also the global context item.</summary>
        public void setInitialContextNode(XdmNode node)
        {
            initialContextNode = node;
            source = null;
        }

        public XdmNode getInitialContextNode() => initialContextNode;

        /// <summary>Set the source document, read when the transformation runs.</summary>
        public void setSource(Source source)
        {
            this.source = source;
            initialContextNode = null;
        }

        /// <summary>Start by calling the named template rather than applying templates; null to apply templates.</summary>
        public void setInitialTemplate(QName name)
        {
            initialTemplate = name;
        }

        /// <summary>Set a stylesheet parameter, or remove it if the value is null.</summary>
        public void setParameter(QName name, Saxon.Api.XdmValue value)
        {
            parameters.put(name.GetStructuredQName(), value?.Unwrap());
        }

        public void setDestination(Destination destination)
        {
            this.destination = destination;
        }

        /// <summary>Run the transformation, writing the principal result to the destination.</summary>
        public void transform()
        {
            if (destination == null)
            {
                throw new SaxonApiException("No destination has been supplied");
            }
            run(destination, @out =>
            {
                if (source != null && initialTemplate == null && isStreamed(source))
                {
                    controller.initializeController(parameters);
                    controller.applyStreamingTemplates(source, stripping, @out);
                    return;
                }
                if (source != null)
                {
                    initialContextNode = new XdmNode(buildSource(source));
                    source = null;
                }
                controller.setGlobalContextItem(initialContextNode?.Implementation);
                controller.initializeController(parameters);
                if (initialTemplate != null)
                {
                    callTemplate(initialTemplate, @out);
                }
                else if (initialContextNode != null)
                {
                    controller.applyTemplates(initialContextNode.Implementation, @out);
                }
                else
                {
                    callTemplate(null, @out);
                }
            });
        }

        /// <summary>A receiver building a document which, once complete, is transformed as the source.</summary>
        public Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            TinyBuilder builder = new TinyBuilder(pipe);
            return new CompletionReceiver(stripping(builder), () =>
            {
                setInitialContextNode(new XdmNode(builder.getCurrentRoot()));
                transform();
            });
        }

        public void onClose(Action listener)
        {
            closeActions.Add(listener);
        }

        public void closeAndNotify()
        {
            foreach (Action a in closeActions)
            {
                a();
            }
        }

        /// <summary>Close the destination of the transformation, then run the actions registered by onClose.</summary>
        public void close()
        {
            destination?.close();
            closeAndNotify();
        }

        /// <summary>Passes events to a builder, then runs an action when they end.</summary>
        internal class CompletionReceiver : ProxyReceiver
        {
            private readonly System.Action onEnd;

            public CompletionReceiver(Receiver next, System.Action onEnd) : base(new TreeReceiver(next))
            {
                this.onEnd = onEnd;
            }

            public override void close()
            {
                base.close();
                onEnd();
            }
        }
    }
}
