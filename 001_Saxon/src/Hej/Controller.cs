namespace Saxon.Hej
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The run-time state of one execution (a transformation, query or validation): it owns the
    /// configuration in use, the error reporter (by default the configuration's), and the current date-time, which is fixed at the
    /// first request so that every call of current-dateTime() in one execution agrees.
    /// </summary>
    public class Controller
    {
        private readonly Configuration config;
        private DateTimeValue currentDateTime;
        private ErrorReporter errorReporter;
        private readonly System.Collections.Generic.Dictionary<(object, string), object> userData =
            new System.Collections.Generic.Dictionary<(object, string), object>();
        private readonly expr.instruct.Executable executable;
        private readonly System.Collections.Generic.Dictionary<PackageData, expr.instruct.Bindery> binderies =
            new System.Collections.Generic.Dictionary<PackageData, expr.instruct.Bindery>();
        private expr.instruct.GlobalParameterSet globalParameters = new expr.instruct.GlobalParameterSet();
        private Item globalContextItem;
        private bool applyConversionRulesToExternalVariables;
        private string baseOutputURI;

        /// <summary>The URI against which the href of xsl:result-document is resolved.</summary>
        public string getBaseOutputURI() => baseOutputURI;

        public void setBaseOutputURI(string uri)
        {
            baseOutputURI = uri;
        }

        /// <summary>A controller with a new empty executable.</summary>
        public Controller(Configuration config) : this(config, new expr.instruct.Executable(config))
        {
        }

        /// <summary>A controller for running the given compiled program, with the configuration's tree model, default collection, trace listener and unparsed-text resolver.</summary>
        public Controller(Configuration config, expr.instruct.Executable executable)
        {
            this.config = config;
            errorReporter = config.makeErrorReporter();
            this.executable = executable;
            treeModel = config.getConfigurationProperty(Feature<int>.TREE_MODEL) == 0 ? TreeModel.LINKED_TREE : TreeModel.TINY_TREE;
            defaultCollection = config.getConfigurationProperty(Feature<string>.DEFAULT_COLLECTION);
            traceListener = config.getConfigurationProperty(Feature<object>.TRACE_LISTENER) as lib.TraceListener;
            unparsedTextResolver = config.getConfigurationProperty(Feature<object>.UNPARSED_TEXT_URI_RESOLVER) as UnparsedTextURIResolver;
        }

        /// <summary>The compiled program this execution runs, or null.</summary>
        public expr.instruct.Executable getExecutable() => executable;

        /// <summary>An iterator tracking the focus over the items of iter, safe for use by several threads if multithreaded.</summary>
        public FocusIterator makeFocusTracker(SequenceIterator iter, bool multithreaded) =>
            config.getFocusTrackerFactory(executable, multithreaded)(iter);

        /// <summary>The values of the global variables of a package in this execution.</summary>
        public expr.instruct.Bindery getBindery(PackageData pack)
        {
            pack ??= new PackageData(config);
            if (!binderies.TryGetValue(pack, out expr.instruct.Bindery b))
            {
                binderies[pack] = b = new expr.instruct.Bindery();
            }
            return b;
        }

        /// <summary>Supply the values of the global parameters, checking that the required ones are present, and discard any variable values computed before.</summary>
        public virtual void initializeController(expr.instruct.GlobalParameterSet parameters)
        {
            executable?.checkSuppliedParameters(parameters);
            globalParameters = parameters;
            binderies.Clear();
        }

        public expr.instruct.GlobalParameterSet getGlobalParameters() => globalParameters;

        private TreeModel treeModel = TreeModel.TINY_TREE;

        /// <summary>The kind of tree built for nodes constructed during the execution.</summary>
        public TreeModel getModel() => treeModel;

        public void setModel(TreeModel model)
        {
            treeModel = model;
        }

        /// <summary>The item that is the focus for evaluating global variables, or null.</summary>
        public Item getGlobalContextItem() => globalContextItem;

        public virtual void setGlobalContextItem(Item item)
        {
            globalContextItem = item;
        }

        /// <summary>True if supplied parameter values are converted to the declared type (untyped atomic values cast) before checking.</summary>
        public bool isApplyFunctionConversionRulesToExternalVariables() => applyConversionRulesToExternalVariables;

        public void setApplyFunctionConversionRulesToExternalVariables(bool apply)
        {
            applyConversionRulesToExternalVariables = apply;
        }

        public Configuration getConfiguration() => config;

        public NamePool getNamePool() => config.getNamePool();

        public ErrorReporter getErrorReporter() => errorReporter;

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        /// <summary>Report a warning to the error reporter; execution goes on.</summary>
        public void warning(string message, string errorCode, s9api.Location locator)
        {
            errorReporter.report(new XmlProcessingIncident(message, errorCode, locator).asWarning());
        }

        /// <summary>Report an error that ends the execution, unless it has been reported already.</summary>
        public void reportFatalError(XPathException err)
        {
            if (!err.hasBeenReported())
            {
                errorReporter.report(new XmlProcessingException(err));
                err.setHasBeenReported(true);
            }
        }

        /// <summary>Data attached to this execution by a key object and a name, or null.</summary>
        public object getUserData(object key, string name)
        {
            return userData.TryGetValue((key, name), out object v) ? v : null;
        }

        /// <summary>Attach data to this execution under a key object and a name; null removes it.</summary>
        public void setUserData(object key, string name, object data)
        {
            if (data == null)
            {
                userData.Remove((key, name));
            }
            else
            {
                userData[(key, name)] = data;
            }
        }

        /// <summary>The date and time of this execution, taken from the clock at the first request.</summary>
        public DateTimeValue getCurrentDateTime()
        {
            if (currentDateTime == null)
            {
                currentDateTime = DateTimeValue.now();
            }
            return currentDateTime;
        }

        /// <summary>The implicit timezone in minutes: that of the current date-time.</summary>
        public int getImplicitTimezone() => getCurrentDateTime().getTimezoneInMinutes();

        /// <summary>A pipeline configuration for this execution, reporting errors to its error reporter.</summary>
        public PipelineConfiguration makePipelineConfiguration()
        {
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.setErrorReporter(errorReporter);
            pipe.setController(this);
            pipe.setHostLanguage(executable.getHostLanguage());
            return pipe;
        }

        /// <summary>A builder of a new tiny tree, fed through this execution's pipeline configuration.</summary>
        public Builder makeBuilder() => new Saxon.Hej.tree.tiny.TinyBuilder(makePipelineConfiguration());

        private readonly DocumentPool sourceDocumentPool = new DocumentPool();
        private JJ_ResourceResolver resourceResolver;
        private CollectionFinder collectionFinder;
        private string defaultCollection;
        private Logger traceFunctionDestination;

        /// <summary>The documents loaded by URI in this execution, which fn:doc and its kin share.</summary>
        public DocumentPool getDocumentPool() => sourceDocumentPool;

        /// <summary>The resolver asked first (before the configuration's) for resources read in this execution; null if none.</summary>
        public JJ_ResourceResolver getResourceResolver() => resourceResolver;

        public void setResourceResolver(JJ_ResourceResolver resolver)
        {
            resourceResolver = resolver;
        }

        /// <summary>Finds collections for fn:collection and fn:uri-collection: this execution's finder, else the configuration's.</summary>
        public CollectionFinder getCollectionFinder() => collectionFinder ?? config.getCollectionFinder();

        public void setCollectionFinder(CollectionFinder finder)
        {
            collectionFinder = finder;
        }

        /// <summary>The URI of the collection that fn:collection() with no argument returns, or null if there is none.</summary>
        public string getDefaultCollection() => defaultCollection;

        public void setDefaultCollection(string uri)
        {
            defaultCollection = uri;
        }

        private lib.TraceListener traceListener;

        /// <summary>The listener told of the traced constructs' evaluation, or null.</summary>
        public lib.TraceListener getTraceListener() => traceListener;

        public void setTraceListener(lib.TraceListener listener)
        {
            traceListener = listener;
        }

        /// <summary>Tell the trace listener, if there is one, that a run starts; closeTraceEpisode tells it the run has finished.</summary>
        public void openTraceEpisode() => traceListener?.open(this);

        public void closeTraceEpisode() => traceListener?.close();

        /// <summary>True if the execution is traced: a trace listener is set.</summary>
        public bool isTracing() => traceListener != null;

        /// <summary>Where fn:trace writes: the logger set for this execution, else the configuration's.</summary>
        public Logger getTraceFunctionDestination() => traceFunctionDestination ?? config.getLogger();

        public void setTraceFunctionDestination(Logger destination)
        {
            traceFunctionDestination = destination;
        }

        private UnparsedTextURIResolver unparsedTextResolver;
        private int schemaValidationMode = Validation.DEFAULT;

        /// <summary>The resolver asked first for the text read by unparsed-text() and its kin; null if none.</summary>
        public UnparsedTextURIResolver getUnparsedTextURIResolver() => unparsedTextResolver;

        public void setUnparsedTextURIResolver(UnparsedTextURIResolver resolver)
        {
            unparsedTextResolver = resolver;
        }

        /// <summary>The schema validation (a <see cref="Validation"/> code) applied to source documents of this execution.</summary>
        public int getSchemaValidationMode() => schemaValidationMode;

        public void setSchemaValidationMode(int mode)
        {
            schemaValidationMode = mode;
        }

        /// <summary>A new outermost dynamic context for evaluating expressions under this controller.</summary>
        public XPathContextMajor newXPathContext() => new XPathContextMajor(this);
    }
}
