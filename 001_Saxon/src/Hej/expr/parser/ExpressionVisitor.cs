namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.s9api;

    /// <summary>Carries the static context and the compiler's settings through type-checking and optimization of an expression tree.</summary>
    public class ExpressionVisitor
    {
        private readonly Configuration config;
        private StaticContext staticContext;
        private bool optimizeForStreaming;
        private bool optimizeForPatternMatching;
        private bool inliningFunctions;
        private bool suppressWarnings;
        private type.Schema schemaForTypeChecking;
        private Optimizer optimizer;

        public ExpressionVisitor(Configuration config)
        {
            this.config = config;
        }

        /// <summary>A visitor for expressions compiled in the given static context.</summary>
        public static ExpressionVisitor make(StaticContext env)
        {
            ExpressionVisitor visitor = new ExpressionVisitor(env.getConfiguration());
            visitor.setStaticContext(env);
            return visitor;
        }

        public Configuration getConfiguration() => config;

        /// <summary>The optimizer asked for rewrites: the one set (a stylesheet compilation's), else the configuration's.</summary>
        public Optimizer obtainOptimizer() => optimizer ??= config.obtainOptimizer();

        public void setOptimizer(Optimizer optimizer) => this.optimizer = optimizer;

        public StaticContext getStaticContext() => staticContext;

        public void setStaticContext(StaticContext staticContext)
        {
            this.staticContext = staticContext;
        }

        /// <summary>The schema whose declarations type checking uses (as when checking the paths of
        /// identity constraints); null to use the schema components known to the static context.</summary>
        public type.Schema getSchemaForTypeChecking() => schemaForTypeChecking;

        public void setSchemaForTypeChecking(type.Schema schema) => schemaForTypeChecking = schema;

        /// <summary>The edition whose features the compiled code may use: that of the configuration.</summary>
        public string getTargetEdition() => config.getEditionCode();

        public bool isOptimizeForStreaming() => optimizeForStreaming;

        public void setOptimizeForStreaming(bool optimizeForStreaming)
        {
            this.optimizeForStreaming = optimizeForStreaming;
        }

        /// <summary>True while the expression being optimized is a match pattern.</summary>
        public bool isOptimizeForPatternMatching() => optimizeForPatternMatching;

        public bool isInliningFunctions() => inliningFunctions;

        public void setInliningFunctions(bool inliningFunctions)
        {
            this.inliningFunctions = inliningFunctions;
        }

        public bool isSuppressWarnings() => suppressWarnings;

        public void setSuppressWarnings(bool suppressWarnings)
        {
            this.suppressWarnings = suppressWarnings;
        }

        /// <summary>Passes a compile-time warning to the static context, unless warnings are suppressed.</summary>
        public void issueWarning(string message, string errorCode, Location locator)
        {
            if (!suppressWarnings && staticContext != null)
            {
                staticContext.issueWarning(message, errorCode, locator);
            }
        }
    }
}
