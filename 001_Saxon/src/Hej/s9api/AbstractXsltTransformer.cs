namespace Saxon.Hej.s9api
{
    using System;
    using Saxon.Api;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trans;

    /// <summary>
    /// What the two kinds of transformer share: the controller of the run and its settings (initial
    /// mode, base output URI, resolvers, reporters), building the source document, and running a
    /// transformation into a destination.
    /// </summary>
    public abstract class AbstractXsltTransformer
    {
        protected readonly Processor processor;
        internal readonly XsltController controller;

        protected AbstractXsltTransformer(Processor processor, XsltController controller)
        {
            this.processor = processor;
            this.controller = controller;
            controller.setApplyFunctionConversionRulesToExternalVariables(true);
        }

        public XsltController getUnderlyingController() => controller;

        protected PreparedStylesheet getExecutable() => (PreparedStylesheet)controller.getExecutable();

        /// <summary>Set the mode in which template rules are first applied; null for the stylesheet's default mode. XTDE0045 if the stylesheet has no such mode.</summary>
        public void setInitialMode(QName modeName)
        {
            Component.M mode = modeName == null ? getExecutable().getDefaultInitialMode() : getExecutable().getMode(modeName.GetStructuredQName());
            if (mode == null)
            {
                throw new SaxonApiException(new XPathException("Requested initial mode " + modeName + " does not exist", "XTDE0045"));
            }
            controller.setInitialMode(mode);
        }

        /// <summary>The name of the initial mode, or null if it is the unnamed mode.</summary>
        public QName getInitialMode()
        {
            Mode mode = controller.getInitialMode()?.getActor();
            return mode == null || mode.isUnnamedMode() ? null : new QName(mode.getModeName());
        }

        public void setBaseOutputURI(string uri) => controller.setBaseOutputURI(uri);

        public string getBaseOutputURI() => controller.getBaseOutputURI();

        public void setErrorReporter(Saxon.Hej.lib.ErrorReporter reporter) => controller.setErrorReporter(reporter);

        public void setTraceFunctionDestination(Logger logger) => controller.setTraceFunctionDestination(logger);

        public void setUnparsedTextResolver(UnparsedTextURIResolver resolver) => controller.setUnparsedTextURIResolver(resolver);

        public void setResourceResolver(JJ_ResourceResolver resolver) => controller.setResourceResolver(resolver);

        /// <summary>Ask for schema validation of source documents; validation (strict or lax) needs a licensed edition.</summary>
        public void setSchemaValidationMode(ValidationMode mode) => controller.setSchemaValidationMode((int)mode);

        /// <summary>The document of a source (a node is used as it is), read with the validation setting (against the stylesheet's schema) and the stylesheet's xsl:strip-space rules.</summary>
        protected NodeInfo buildSource(Source source)
        {
            if (source is NodeInfo node)
            {
                return node;
            }
            int validation = controller.getSchemaValidationMode();
            if (validation == Validation.STRICT || validation == Validation.LAX)
            {
                controller.getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema validation", -1);
            }
            // The tiny tree keeps no line numbers; the linked tree does.
            Builder builder = (controller.getConfiguration().isLineNumbering() ? Saxon.Hej.om.TreeModel.LINKED_TREE : controller.getModel()).makeBuilder(controller.makePipelineConfiguration());
            Sender.send(source, stripping(builder), controller.getConfiguration().getParseOptions().withSchemaValidationMode(validation)
                .withSchema(getExecutable().getTopLevelPackage().getImportedSchema()));
            return builder.getCurrentRoot();
        }

        /// <summary>The receiver that applies the stylesheet's xsl:strip-space rules to a source document on its way to the builder.</summary>
        internal Receiver stripping(Receiver builder)
        {
            SpaceStrippingRule rule = getExecutable().getTopLevelPackage().getStripperRules();
            return rule == NoElementsSpaceStrippingRule.INSTANCE ? builder : new Stripper(rule, builder);
        }

        /// <summary>True if templates applied to the source are applied as it is read: it is not a node, and the initial mode is streamable.</summary>
        protected bool isStreamed(Source source) => !(source is NodeInfo) && controller.getInitialMode()?.getActor().isDeclaredStreamable() == true;

        /// <summary>
        /// Run a transformation whose principal result goes to the destination (raw if a serializer's
        /// build-tree parameter, explicit or implied by the method, is off), which is closed
        /// afterwards; an engine error becomes a SaxonApiException.
        /// </summary>
        protected void run(Destination destination, Action<Receiver> body)
        {
            try
            {
                PipelineConfiguration pipe = controller.makePipelineConfiguration();
                pipe.setController(controller);
                SerializationProperties props = controller.getExecutable().getPrimarySerializationProperties();
                controller.setBuildTree(!(destination is Serializer s) || s.combine(props).isBuildTree());
                body(destination.getReceiver(pipe, props));
                destination.closeAndNotify();
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
            catch (UncheckedXPathException e)
            {
                throw new SaxonApiException(e.getXPathException());
            }
        }

        /// <summary>Call a named template (xsl:initial-template if the name is null) as the initial template.</summary>
        protected void callTemplate(QName name, Receiver @out)
        {
            StructuredQName templateName = name == null ? new StructuredQName("xsl", NamespaceUri.XSLT, "initial-template") : name.GetStructuredQName();
            expr.instruct.NamedTemplate template = getExecutable().getNamedTemplate(templateName);
            if (template == null)
            {
                throw new XPathException("Requested initial template " + templateName.getDisplayName() + " does not exist", "XTDE0040");
            }
            controller.callTemplate(template, @out);
        }
    }
}
