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

        public virtual Expression optimizeQuantifiedExpressionForStreaming(QuantifiedExpression expr) => expr;

        /// <summary>Evaluate an argument of a streaming function; the base evaluates it in full.</summary>
        public virtual Sequence evaluateStreamingArgument(Expression expr, XPathContext context) => ExpressionTool.eagerEvaluate(expr, context);

        /// <summary>Check an axis step against the schema type of the context item; without schema types, the step as it is.</summary>
        public virtual Expression checkAxisExprAgainstSchema(AxisExpression expr, ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, bool warnings) => expr;

        /// <summary>A streamed evaluation of the argument of saxon:stream(), or null if none can be made (as here, without streaming).</summary>
        public virtual Expression optimizeSaxonStreamFunction(ExpressionVisitor visitor, ContextItemStaticInfo cisi, Expression select) => null;

        /// <summary>Make explicit the copying of nodes an operand passes through to its parent; the base leaves copying implicit.</summary>
        public virtual void makeCopyOperationsExplicit(Expression parent, Operand childOp)
        {
        }

        /// <summary>Check a template rule declared streamable against the streamability rules; without streaming, it is simply not streamed.</summary>
        public virtual void checkStreamability(style.XSLTemplate sourceTemplate, TemplateRule compiledTemplate)
        {
        }

        /// <summary>Check a function declared streamable against the streamability rules; without streaming, it is simply not streamed.</summary>
        public virtual void assessFunctionStreamability(style.XSLFunction sourceFunction, UserFunction compiledFunction)
        {
        }

        /// <summary>The value of an indexed variable; the base builds no index, so the items as they are.</summary>
        public virtual GroundedValue makeIndexedValue(SequenceIterator iter) => SequenceTool.toGroundedValue(iter);

        /// <summary>Optimize a pattern that matches the nodes selected by an expression; nothing to do in the base.</summary>
        public virtual void optimizeNodeSetPattern(pattern.NodeSetPattern pattern)
        {
        }

        /// <summary>Replace expressions by their streamed forms; nothing to replace without streaming.</summary>
        public virtual void prepareForStreaming(Expression exp)
        {
        }

        /// <summary>Move subexpressions that depend on nothing local into global variables; null as the base extracts none.</summary>
        public virtual Expression promoteExpressionsToGlobal(Expression expr, GlobalVariableManager globalVariableManager, ExpressionVisitor visitor) => null;

        /// <summary>A faster equivalent of an xsl:number instruction, or null if there is none (as here).</summary>
        public virtual Expression optimizeNumberInstruction(NumberInstruction ni, ContextItemStaticInfo contextInfo) => null;
    }
}
