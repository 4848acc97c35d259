namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;

    /// <summary>
    /// Settings shared by the stages of one push pipeline: the configuration, the error reporter,
    /// named components, and options affecting validation and copying.
    /// </summary>
    public class PipelineConfiguration
    {
        private Configuration config;
        private ErrorReporter errorReporter;
        private CopyInformee copyInformee;
        private bool recoverFromValidationErrors;
        private ParseOptions parseOptions;
        private Dictionary<string, object> components;
        private Saxon.Api.HostLanguage hostLanguage = Saxon.Api.HostLanguage.XSLT;
        private Controller controller;

        public PipelineConfiguration(Configuration config)
        {
            this.config = config;
            errorReporter = config.makeErrorReporter();
            parseOptions = config.getParseOptions();
        }

        /// <summary>A copy whose settings can then be changed without affecting the original.</summary>
        public PipelineConfiguration(PipelineConfiguration p)
        {
            config = p.config;
            errorReporter = p.errorReporter;
            copyInformee = p.copyInformee;
            recoverFromValidationErrors = p.recoverFromValidationErrors;
            parseOptions = p.parseOptions;
            hostLanguage = p.hostLanguage;
            controller = p.controller;
            context = p.context;
            if (p.components != null)
            {
                components = new Dictionary<string, object>(p.components);
            }
        }

        public Configuration getConfiguration() => config;

        public ErrorReporter getErrorReporter() => errorReporter;

        public void setErrorReporter(ErrorReporter errorReporter)
        {
            this.errorReporter = errorReporter;
        }

        /// <summary>The language whose rules (notably error codes) apply to this pipeline.</summary>
        public Saxon.Api.HostLanguage getHostLanguage() => hostLanguage;

        public void setHostLanguage(Saxon.Api.HostLanguage language)
        {
            hostLanguage = language;
        }

        public bool isXSLT() => hostLanguage == Saxon.Api.HostLanguage.XSLT;

        /// <summary>The controller of the execution this pipeline belongs to, or null.</summary>
        public Controller getController() => controller;

        public void setController(Controller controller)
        {
            this.controller = controller;
        }

        public CopyInformee getCopyInformee() => copyInformee;

        public void setCopyInformee(CopyInformee informee)
        {
            copyInformee = informee;
        }

        /// <summary>Set the copy informee as a function of the element being copied.</summary>
        public void setCopyInformee(System.Func<om.NodeInfo, object> informee) => copyInformee = informee == null ? null : new FunctionInformee(informee);

        private sealed class FunctionInformee : CopyInformee
        {
            private readonly System.Func<om.NodeInfo, object> function;
            internal FunctionInformee(System.Func<om.NodeInfo, object> function) => this.function = function;
            public object notifyElementNode(om.NodeInfo element) => function(element);
        }

        /// <summary>Whether validation goes on after errors (set here, or asked by the pipeline's parse options).</summary>
        public bool isRecoverFromValidationErrors() => recoverFromValidationErrors || parseOptions.isContinueAfterValidationErrors();

        public void setRecoverFromValidationErrors(bool recover)
        {
            recoverFromValidationErrors = recover;
        }

        public bool isUseXsiSchemaLocation() => parseOptions.isUseXsiSchemaLocation();

        public void setUseXsiSchemaLocation(bool recognize)
        {
            parseOptions = parseOptions.withUseXsiSchemaLocation(recognize);
        }

        /// <summary>The options for parsing and validating the documents passing through the pipeline; at first the configuration's.</summary>
        public ParseOptions getParseOptions() => parseOptions;

        public void setParseOptions(ParseOptions options)
        {
            parseOptions = options;
        }

        /// <summary>Register a named object for use by any stage of the pipeline (null removes it).</summary>
        public void setComponent(string name, object value)
        {
            if (components == null)
            {
                components = new Dictionary<string, object>();
            }
            if (value == null)
            {
                components.Remove(name);
            }
            else
            {
                components[name] = value;
            }
        }

        public object getComponent(string name)
        {
            return components != null && components.TryGetValue(name, out object value) ? value : null;
        }

        private expr.XPathContext context;

        /// <summary>The dynamic context in which the pipeline runs, if known (e.g. for a streamed input).</summary>
        public expr.XPathContext getXPathContext() => context;

        public void setXPathContext(expr.XPathContext context)
        {
            this.context = context;
        }
    }
}
