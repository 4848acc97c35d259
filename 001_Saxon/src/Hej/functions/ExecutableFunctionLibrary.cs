namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>The user-defined functions of an executable (such as the functions of a compiled query library), by name and arity.</summary>
    public class ExecutableFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly Dictionary<SymbolicName.F, UserFunction> functions = new Dictionary<SymbolicName.F, UserFunction>();

        public ExecutableFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        /// <summary>Adds the function, in place of any of the same name and arity.</summary>
        public virtual void addFunction(UserFunction fn)
        {
            functions[new SymbolicName.F(fn.getFunctionName(), fn.getArity())] = fn;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) => functions.ContainsKey(functionName);

        /// <summary>A call bound to the function, or null if the library has no such function.</summary>
        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            if (!functions.TryGetValue(functionName, out UserFunction fn))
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

        /// <summary>A new library holding the same functions.</summary>
        public virtual FunctionLibrary copy()
        {
            ExecutableFunctionLibrary lib = new ExecutableFunctionLibrary(config);
            foreach (UserFunction fn in functions.Values)
            {
                lib.addFunction(fn);
            }
            return lib;
        }
    }
}
