namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Properties = Saxon.Ejava.util.Properties;

    /// <summary>
    /// A compiled query, made by <see cref="StaticQueryContext.compileQuery(string)"/>, that can be run any number of
    /// times, each run with a <see cref="DynamicQueryContext"/> giving its context item and external variables.
    /// Dynamic errors are thrown as XPathException with their error codes.
    /// </summary>
    public class XQueryExpression
    {
        protected Expression expression;
        protected SlotManager stackFrameMap = new SlotManager(0);
        protected Executable executable;
        protected QueryModule mainModule;

        /// <summary>The query whose body (type-checked and optimized) is exp, compiled in the static context of mainModule.</summary>
        public XQueryExpression(Expression exp, QueryModule mainModule, bool streaming)
        {
            if (streaming)
            {
                mainModule.getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "streaming", -1);
            }
            expression = exp;
            this.mainModule = mainModule;
            executable = mainModule.getExecutable();
            ExpressionTool.allocateSlots(exp, 0, stackFrameMap);
            Expression contextDefault = executable.getGlobalContextRequirement()?.getDefaultValue();
            if (contextDefault != null)
            {
                ExpressionTool.allocateSlots(contextDefault, 0, stackFrameMap);
            }
        }

        /// <summary>The expression tree of the query body.</summary>
        public Expression getExpression() => expression;

        public QueryModule getMainModule() => mainModule;

        public Executable getExecutable() => executable;

        public PackageData getPackageData() => mainModule.getPackageData();

        /// <summary>True if the query is an updating query; never in this edition.</summary>
        public virtual bool isUpdateQuery() => false;

        /// <summary>A controller for a run of the query, initialized from the dynamic context.</summary>
        public virtual Controller newController(DynamicQueryContext env)
        {
            Controller controller = new Controller(executable.getConfiguration(), executable);
            env.initializeController(controller);
            return controller;
        }

        /// <summary>
        /// The dynamic context for evaluating the body: the context item (supplied, or computed by the default of
        /// "declare context item") is the focus, and must have the declared type (XPTY0004).
        /// </summary>
        protected XPathContextMajor initialContext(DynamicQueryContext env, Controller controller)
        {
            Item item = controller.getGlobalContextItem();
            GlobalContextRequirement gcr = executable.getGlobalContextRequirement();
            if (gcr != null && gcr.getDefaultValue() != null && (item == null || !gcr.isExternal()))
            {
                XPathContextMajor c = controller.newXPathContext();
                c.openStackFrame(stackFrameMap);
                item = gcr.getDefaultValue().evaluateItem(c);
                controller.setGlobalContextItem(item);
            }
            if (item != null && gcr != null && !gcr.getRequiredItemType().matches(item))
            {
                throw new XPathException("The context item does not match the required type " + gcr.getRequiredItemType(), "XPTY0004");
            }
            XPathContextMajor context = controller.newXPathContext();
            if (item != null)
            {
                context.setCurrentIterator(new ManualIterator(item));
            }
            context.openStackFrame(stackFrameMap);
            return context;
        }

        /// <summary>Run the query, delivering the result item by item.</summary>
        public SequenceIterator iterator(DynamicQueryContext env)
        {
            try
            {
                Controller controller = newController(env);
                return expression.iterate(initialContext(env, controller));
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        /// <summary>Run the query, returning the items of the result.</summary>
        public IList<Item> evaluate(DynamicQueryContext env)
        {
            try
            {
                List<Item> result = new List<Item>();
                SequenceIterator iter = iterator(env);
                for (Item item; (item = iter.next()) != null;)
                {
                    result.Add(item);
                }
                return result;
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        /// <summary>
        /// Run the query and serialize its result to the destination, with the serialization parameters the query
        /// declares overridden by those given (which may be null).
        /// </summary>
        public void run(DynamicQueryContext env, Result result, Properties outputProperties)
        {
            Controller controller = newController(env);
            XPathContextMajor context = initialContext(env, controller);
            SerializationProperties props = new SerializationProperties(validateOutputProperties(controller, outputProperties));
            Receiver receiver = executable.getConfiguration().getSerializerFactory().getReceiver(result, props, controller.makePipelineConfiguration());
            ComplexContentOutputter output = new ComplexContentOutputter(receiver);
            output.open();
            if (props.isBuildTree())
            {
                output.startDocument(ReceiverOption.NONE);
                processQuery(output, context);
                output.endDocument();
            }
            else
            {
                processQuery(output, context);
            }
            output.close();
        }

        /// <summary>Close the output stream of the result if it was opened here (the caller gave only a system ID).</summary>
        protected void closeStreamIfNecessary(Saxon.Ejavax.xml.transform.stream.StreamResult result, bool mustClose)
        {
            if (mustClose)
            {
                result.getOutputStream()?.Close();
            }
        }

        /// <summary>Evaluate the body, writing its result to the destination.</summary>
        protected internal virtual void processQuery(Outputter dest, XPathContext context)
        {
            try
            {
                expression.process(dest, context);
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        /// <summary>The serialization parameters declared in the query, with the given ones (checked) taking precedence.</summary>
        protected Properties validateOutputProperties(Controller controller, Properties supplied)
        {
            Properties props = new Properties();
            props.putAll(executable.getPrimarySerializationProperties().getProperties());
            if (supplied != null)
            {
                SerializerFactory factory = controller.getConfiguration().getSerializerFactory();
                foreach (string key in supplied.stringPropertyNames())
                {
                    props.setProperty(key, factory.checkOutputProperty(key, supplied.getProperty(key)));
                }
            }
            return props;
        }

        /// <summary>Run an updating query; no query is updating in this edition, so this fails.</summary>
        public virtual ISet<MutableNodeInfo> runUpdate(DynamicQueryContext dynamicEnv)
        {
            throw new XPathException("Calling runUpdate() on a non-updating query");
        }

        public virtual void runUpdate(DynamicQueryContext dynamicEnv, UpdateAgent agent)
        {
            throw new XPathException("Calling runUpdate() on a non-updating query");
        }

        /// <summary>Run the query streaming its principal input; no query is compiled for streaming in this edition, so this fails.</summary>
        public virtual void runStreamed(DynamicQueryContext dynamicEnv, Source source, Result result, Properties outputProperties)
        {
            throw new XPathException("Query was not compiled for streaming");
        }
    }
}
