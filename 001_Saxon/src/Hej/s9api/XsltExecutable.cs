namespace Saxon.Hej.s9api
{
    using System.Collections.Generic;
    using Saxon.Api;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trace;
    using Saxon.Hej.value;

    /// <summary>A compiled stylesheet, ready to be loaded (any number of times, in any thread) for running.</summary>
    public class XsltExecutable
    {
        private readonly Processor processor;
        private readonly PreparedStylesheet stylesheet;

        internal XsltExecutable(Processor processor, PreparedStylesheet stylesheet)
        {
            this.processor = processor;
            this.stylesheet = stylesheet;
        }

        /// <summary>A transformer for one run in the XSLT 2.0 style.</summary>
        public XsltTransformer load() => new XsltTransformer(processor, stylesheet.newController());

        /// <summary>A transformer for runs in the XSLT 3.0 style.</summary>
        public Xslt30Transformer load30() => new Xslt30Transformer(processor, stylesheet.newController());

        /// <summary>The global parameters (xsl:param) of the stylesheet, with their declared types.</summary>
        public Dictionary<QName, ParameterDetails> getGlobalParameters()
        {
            Dictionary<QName, ParameterDetails> result = new Dictionary<QName, ParameterDetails>();
            foreach (KeyValuePair<StructuredQName, GlobalParam> p in stylesheet.getGlobalParameters())
            {
                result[new QName(p.Key)] = new ParameterDetails(p.Value.getRequiredType(), p.Value.isRequiredParam());
            }
            return result;
        }

        /// <summary>
        /// Write the compiled form of the stylesheet as XML to the destination: a stylesheet element holding the expression tree of
        /// each component (modes with their template rules). It is not a saved package, which is licensed.
        /// </summary>
        public void explain(Destination destination)
        {
            Configuration config = processor.getUnderlyingConfiguration();
            ExpressionPresenter presenter = new ExpressionPresenter(config,
                destination.getReceiver(config.makePipelineConfiguration(), new SerializationProperties()));
            presenter.startElement("stylesheet");
            foreach (expr.Component c in stylesheet.getTopLevelPackage().getComponentIndex().Values)
            {
                c.getActor().export(presenter);
            }
            presenter.endElement();
            presenter.close();
            destination.closeAndNotify();
        }

        /// <summary>The declared type of a global parameter.</summary>
        public class ParameterDetails
        {
            private readonly SequenceType type;
            private readonly bool required;

            public ParameterDetails(SequenceType type, bool required)
            {
                this.type = type;
                this.required = required;
            }

            public SequenceType getUnderlyingDeclaredType() => type;

            public bool isRequired() => required;
        }
    }
}
