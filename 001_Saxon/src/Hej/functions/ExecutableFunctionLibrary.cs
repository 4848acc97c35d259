namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>The user-defined functions of an executable (such as the global functions of a query), by name and arity.</summary>
    public class ExecutableFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly Dictionary<SymbolicName.F, UserFunction> functions = new Dictionary<SymbolicName.F, UserFunction>();

        public ExecutableFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        public virtual void addFunction(UserFunction fn)
        {
            functions[new SymbolicName.F(fn.getFunctionName(), fn.getArity())] = fn;
        }

        /// <summary>Whether the library has a function of this name and arity.</summary>
        public virtual bool isAvailable(SymbolicName.F functionName, Schema schema, int languageLevel) => functions.ContainsKey(functionName);

        /// <summary>A call on the function of this name and arity, or null if there is none (or keywords are used).</summary>
        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            if (!functions.TryGetValue(functionName, out UserFunction fn) || keywords != null && keywords.Count > 0)
            {
                return null;
            }
            UserFunctionCall call = new UserFunctionCall();
            call.setFunctionName(functionName.getComponentName());
            call.setFunction(fn);
            call.setArguments(staticArgs);
            return call;
        }

        public virtual FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) =>
            functions.TryGetValue(functionName, out UserFunction fn) ? fn : null;

        /// <summary>A library holding the same functions, to which others may be added.</summary>
        public virtual FunctionLibrary copy()
        {
            ExecutableFunctionLibrary lib = new ExecutableFunctionLibrary(config);
            foreach (KeyValuePair<SymbolicName.F, UserFunction> e in functions)
            {
                lib.functions[e.Key] = e.Value;
            }
            return lib;
        }
    }
}
