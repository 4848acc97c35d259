namespace Saxon.Hej.query
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>The dynamic context of one run of a compiled query: the context item, the values of external variables, and where errors go.</summary>
    public class DynamicQueryContext
    {
        private readonly Configuration config;
        private Item contextItem;
        private readonly GlobalParameterSet parameters = new GlobalParameterSet();
        private ErrorReporter errorReporter;

        public DynamicQueryContext(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        /// <summary>Set the context item of the query; the value must be a single item, or empty for none (XPTY0004 otherwise).</summary>
        public void setContextValue(GroundedValue value)
        {
            if (value.getLength() > 1)
            {
                throw new XPathException("The context value of a query must be a single item", "XPTY0004");
            }
            contextItem = value.head();
        }

        /// <summary>Supply the value of the external variable with the given name.</summary>
        public void setParameter(StructuredQName name, GroundedValue value)
        {
            parameters.put(name, value);
        }

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        public ErrorReporter getErrorReporter() => errorReporter;

        /// <summary>Give the controller of a run of the query the context item, the parameters, and the error reporter.</summary>
        public void initializeController(Controller controller)
        {
            controller.initializeController(parameters);
            controller.setGlobalContextItem(contextItem);
            if (errorReporter != null)
            {
                controller.setErrorReporter(errorReporter);
            }
        }
    }
}
