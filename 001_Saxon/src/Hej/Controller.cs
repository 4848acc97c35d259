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

        public Controller(Configuration config)
        {
            this.config = config;
            errorReporter = config.makeErrorReporter();
        }

        public Configuration getConfiguration() => config;

        public NamePool getNamePool() => config.getNamePool();

        public ErrorReporter getErrorReporter() => errorReporter;

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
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
            return pipe;
        }

        /// <summary>A builder of a new tiny tree, fed through this execution's pipeline configuration.</summary>
        public Builder makeBuilder() => new Saxon.Hej.tree.tiny.TinyBuilder(makePipelineConfiguration());

        /// <summary>A new outermost dynamic context for evaluating expressions under this controller.</summary>
        public XPathContextMajor newXPathContext() => new XPathContextMajor(this);
    }
}
