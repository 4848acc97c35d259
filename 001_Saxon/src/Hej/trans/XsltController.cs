namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Ejava.util.function;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>
    /// The controller of an XSLT transformation: besides what every execution has, the initial
    /// mode and template and their parameters, the handling of xsl:message, the result documents
    /// written so far, and the accumulator values.
    /// </summary>
    public class XsltController : Controller
    {
        private Component.M initialMode;
        private ParameterSet initialTemplateParams;
        private ParameterSet initialTemplateTunnelParams;
        private Consumer<Message> messageHandler;
        private readonly Dictionary<StructuredQName, int> messageCounters = new Dictionary<StructuredQName, int>();
        private readonly HashSet<string> outputDestinations = new HashSet<string>();
        private readonly AccumulatorManager accumulatorManager = new AccumulatorManager();
        private ResultDocumentResolver resultDocumentResolver;
        private bool buildTree = true;

        public XsltController(Configuration config, Executable executable) : base(config, executable)
        {
            resultDocumentResolver = config.getConfigurationProperty(Feature<object>.OUTPUT_URI_RESOLVER) as ResultDocumentResolver;
        }

        public Component.M getInitialMode() => initialMode;

        /// <summary>Set the mode in which applyTemplates starts.</summary>
        public void setInitialMode(Component.M mode)
        {
            initialMode = mode;
        }

        /// <summary>Set the parameters (tunnel or not) passed to the initial template or the template rules first applied.</summary>
        public void setInitialTemplateParameters(ParameterSet parameters, bool tunnel)
        {
            if (tunnel)
            {
                initialTemplateTunnelParams = parameters;
            }
            else
            {
                initialTemplateParams = parameters;
            }
        }

        /// <summary>Whether the principal result is built into a document (the default) or delivered as the raw sequence.</summary>
        public void setBuildTree(bool buildTree)
        {
            this.buildTree = buildTree;
        }

        public Consumer<Message> getMessageHandler() => messageHandler;

        /// <summary>Set the handler of messages; by default they are written to the configuration's logger.</summary>
        public void setMessageHandler(Consumer<Message> handler)
        {
            messageHandler = handler;
        }

        /// <summary>The number of messages output under each error code.</summary>
        public IDictionary<StructuredQName, int> getMessageCounters() => messageCounters;

        public void incrementMessageCounter(StructuredQName code)
        {
            messageCounters[code] = messageCounters.TryGetValue(code, out int n) ? n + 1 : 1;
        }

        public AccumulatorManager getAccumulatorManager() => accumulatorManager;

        public ResultDocumentResolver getResultDocumentResolver() => resultDocumentResolver;

        public void setResultDocumentResolver(ResultDocumentResolver resolver)
        {
            resultDocumentResolver = resolver;
        }

        /// <summary>Claim an output URI for a result document: XTDE1490 if it has been written already in this transformation.</summary>
        public void checkUniqueOutputDestination(string uri)
        {
            if (uri != null && !outputDestinations.Add(uri))
            {
                throw new XPathException("Cannot write more than one result document to the same URI: " + uri, "XTDE1490");
            }
        }

        /// <summary>Forget an output URI, so that a result document may be written to it again.</summary>
        public void removeUnavailableOutputDestination(string uri)
        {
            outputDestinations.Remove(uri);
        }

        public void removeUnavailableOutputDestination(DocumentKey uri) => removeUnavailableOutputDestination(uri.ToString());

        /// <summary>
        /// Apply templates in the initial mode to the items of the source, building the principal
        /// result as a document (unless build-tree is off) sent to the receiver.
        /// </summary>
        public void applyTemplates(Sequence source, Receiver @out)
        {
            if (initialMode == null)
            {
                throw new XPathException("No initial mode has been set", "XTDE0044");
            }
            ComplexContentOutputter output = openResult(@out);
            XPathContextMajor c = newXPathContext();
            c.setCurrentOutputUri(getBaseOutputURI());
            c.trackFocus(source.iterate());
            c.setCurrentMode(initialMode);
            c.setCurrentComponent(initialMode);
            Expression.dispatchTailCall(initialMode.getActor().applyTemplates(
                initialTemplateParams, initialTemplateTunnelParams, null, output, c, Loc.NONE));
            closeResult(output);
        }

        /// <summary>
        /// Apply templates in the initial mode, a streamable one, to the document read from the source
        /// as it is read, through the receiver the configuration makes for streamed template rules;
        /// the stripper, if any, filters the events on their way.
        /// </summary>
        public void applyStreamingTemplates(Ejavax.xml.transform.Source source, System.Func<Receiver, Receiver> stripper, Receiver @out)
        {
            ComplexContentOutputter output = openResult(@out);
            XPathContextMajor c = newXPathContext();
            c.setCurrentOutputUri(getBaseOutputURI());
            c.setCurrentMode(initialMode);
            c.setCurrentComponent(initialMode);
            Receiver streamer = getConfiguration().makeStreamingTransformer(initialMode.getActor(), initialTemplateParams, initialTemplateTunnelParams, output, c);
            Sender.send(source, stripper(streamer), getConfiguration().getParseOptions());
            closeResult(output);
        }

        /// <summary>Call a named template as the initial template, with the global context item (if any) as its context item.</summary>
        public void callTemplate(NamedTemplate template, Receiver @out)
        {
            ComplexContentOutputter output = openResult(@out);
            XPathContextMajor c = newXPathContext();
            c.setCurrentOutputUri(getBaseOutputURI());
            if (getGlobalContextItem() != null)
            {
                c.setCurrentIterator(new tree.iter.ManualIterator(getGlobalContextItem()));
            }
            c.setCurrentMode(initialMode);
            Expression.dispatchTailCall(template.expand(output, c, initialTemplateParams, initialTemplateTunnelParams));
            closeResult(output);
        }

        private ComplexContentOutputter openResult(Receiver @out)
        {
            ComplexContentOutputter output = new ComplexContentOutputter(@out);
            output.open();
            if (buildTree)
            {
                output.startDocument(ReceiverOption.NONE);
            }
            return output;
        }

        private void closeResult(ComplexContentOutputter output)
        {
            if (buildTree)
            {
                output.endDocument();
            }
            output.close();
        }
    }
}
