namespace Saxon.Hej.sxpath
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.type;

    /// <summary>
    /// Compiles free-standing XPath expressions against an <see cref="IndependentContext"/>: parses,
    /// type-checks and optimizes them, and allocates the slots of their stack frames (the declared variables
    /// first, then the range variables of the expression).
    /// </summary>
    public class XPathEvaluator
    {
        private readonly Configuration config;
        private IndependentContext staticContext;

        public XPathEvaluator(Configuration config)
        {
            this.config = config;
            staticContext = new IndependentContext(config);
        }

        public Configuration getConfiguration() => config;

        public IndependentContext getStaticContext() => staticContext;

        public void setStaticContext(IndependentContext context)
        {
            staticContext = context;
        }

        /// <summary>Compile an expression; a static error (such as XPST0003 for a syntax error) is thrown as an XPathException.</summary>
        public XPathExpression createExpression(string expression)
        {
            Expression exp = ExpressionTool.make(expression, staticContext, 0, Tokenizer.END_OF_INPUT, null);
            ExpressionVisitor visitor = ExpressionVisitor.make(staticContext);
            ContextItemStaticInfo cit = staticContext.isContextItemParentless()
                ? new ContextItemStaticInfo(value.SequenceType.one(staticContext.getRequiredContextItemType()), Optionality.OPTIONAL, true)
                : config.makeContextItemStaticInfo(staticContext.getRequiredContextItemType(), Optionality.OPTIONAL);
            exp = exp.typeCheck(visitor, cit);
            exp = exp.optimize(visitor, cit);
            exp = postProcess(exp, visitor, cit);
            SlotManager map = staticContext.getStackFrameMap();
            int external = map.getNumberOfVariables();
            ExpressionTool.allocateSlots(exp, external, map);
            return new XPathExpression(staticContext, exp, map, external);
        }

        /// <summary>A last rewrite of the optimized expression, for subclasses; the base changes nothing.</summary>
        protected internal virtual Expression postProcess(Expression exp, ExpressionVisitor visitor, ContextItemStaticInfo cit) => exp;
    }
}
