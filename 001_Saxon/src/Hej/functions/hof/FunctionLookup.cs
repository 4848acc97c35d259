namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:function-lookup($name, $arity): the function with that name and arity in the function library of
    /// the static context of the call, or the empty sequence if there is none. A call that was not compiled
    /// in a static context (a dynamic call on function-lookup#2) searches the built-in functions of the configuration.
    /// </summary>
    public class FunctionLookup : SystemFunction
    {
        private StaticContext staticContext;

        /// <summary>Keeps the static context of the call, whose function library the lookup searches.</summary>
        public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
        {
            staticContext = visitor.getStaticContext();
            return null;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            StructuredQName name = ((QNameValue)arguments[0].head()).getStructuredQName();
            long arity = ((IntegerValue)arguments[1].head()).longValue();
            if (arity < 0 || arity > int.MaxValue)
            {
                return EmptySequence.INSTANCE;
            }
            if (staticContext != null)
            {
                return staticContext.getFunctionLibrary().getFunctionItem(new SymbolicName.F(name, (int)arity), staticContext) ?? (Sequence)EmptySequence.INSTANCE;
            }
            return context.getConfiguration().getSystemFunction(name, (int)arity) ?? (Sequence)EmptySequence.INSTANCE;
        }
    }
}
