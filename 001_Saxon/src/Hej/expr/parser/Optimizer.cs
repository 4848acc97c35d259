namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// The rewrites that expressions ask of the configuration's optimizer while being optimized. This base
    /// optimizer makes none of the edition-specific rewrites: each method returns what it was given (or
    /// states that no index or key can be used); an edition's optimizer overrides them.
    /// </summary>
    public class Optimizer
    {
        protected readonly Configuration config;
        private OptimizerOptions optimizerOptions = OptimizerOptions.FULL_EE_OPTIMIZATION;

        public Optimizer(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        public void setOptimizerOptions(OptimizerOptions options)
        {
            optimizerOptions = options;
        }

        public OptimizerOptions getOptimizerOptions() => optimizerOptions;

        public bool isOptionSet(int option) => optimizerOptions.isSet(option);

        /// <summary>Report a rewrite to the log, if the configuration asks for optimizer decisions to be traced.</summary>
        public void trace(string message, Expression exp)
        {
            if (config.getBooleanProperty(Feature<bool>.TRACE_OPTIMIZER_DECISIONS))
            {
                config.getLogger().info("OPT : " + message + " " + exp?.toShortString());
            }
        }

        public virtual Expression optimizeValueComparison(ValueComparison vc, ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) => vc;

        public virtual Expression optimizeGeneralComparison(ExpressionVisitor visitor, GeneralComparison gc, bool backwardsCompatible, ContextItemStaticInfo contextItemType) => gc;

        /// <summary>A rewrite of a disjunction of comparisons on a common operand; null for none.</summary>
        public virtual Expression tryGeneralComparison(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType, OrExpression orExpr) => null;

        /// <summary>A rewrite of a choose as a switch on a common operand; the base keeps the choose.</summary>
        public virtual Expression trySwitch(Choose choose, ExpressionVisitor visitor) => choose;

        public virtual Expression tryIndexedFilter(FilterExpression f, ExpressionVisitor visitor, bool indexFirstOperand, bool contextIsDoc) => f;

        public virtual FilterExpression reorderPredicates(FilterExpression f, ExpressionVisitor visitor, ContextItemStaticInfo cisi) => f;

        /// <summary>A key lookup equivalent to the path, or null if there is none.</summary>
        public virtual Expression convertPathExpressionToKey(SlashExpression pathExp, ExpressionVisitor visitor) => null;

        /// <summary>The path as a filter expression, or null if it cannot be rewritten.</summary>
        public virtual FilterExpression convertToFilterExpression(SlashExpression pathExp, TypeHierarchy th) => null;

        /// <summary>How the filter could be indexed: 0, no indexing.</summary>
        public virtual int isIndexableFilter(Expression filter) => 0;

        public virtual Expression makeConditionalDocumentSorter(DocumentSorter sorter, SlashExpression path) => sorter;

        public virtual Expression tryInlineFunctionCall(UserFunctionCall functionCall, ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) => functionCall;

        public virtual Expression eliminateCommonSubexpressions(Expression @in) => @in;

        public virtual Expression generateMultithreadedInstruction(Expression instruction) => instruction;

        public virtual Expression optimizeForExpressionForStreaming(ForExpression expr) => expr;

        /// <summary>The streamed form of the argument of saxon:stream(), or null if there is none: this edition does not stream.</summary>
        public virtual Expression optimizeSaxonStreamFunction(ExpressionVisitor visitor, ContextItemStaticInfo cisi, Expression select) => null;

        public virtual Expression optimizeQuantifiedExpressionForStreaming(QuantifiedExpression expr) => expr;

        /// <summary>Evaluate an argument of a streaming function; the base evaluates it in full.</summary>
        public virtual Sequence evaluateStreamingArgument(Expression expr, XPathContext context) => ExpressionTool.eagerEvaluate(expr, context);
    }
}
