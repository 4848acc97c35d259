namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>The integrated extension functions registered with a configuration, each described by an ExtensionFunctionDefinition.</summary>
    public class IntegratedFunctionLibrary : FunctionLibrary
    {
        /// <summary>
        /// Entries are keyed by name alone, so each name holds one definition with one arity.
        /// </summary>
        private readonly Dictionary<StructuredQName, ExtensionFunctionDefinition> functions = new Dictionary<StructuredQName, ExtensionFunctionDefinition>();

        /// <summary>Register a function, replacing any of the same name.</summary>
        public void registerFunction(ExtensionFunctionDefinition function)
        {
            // A later registration with the same name replaces the earlier one, whatever its
            // arity.
            functions[function.getFunctionQName()] = function;
        }

        private ExtensionFunctionDefinition lookup(SymbolicName.F name) =>
            functions.TryGetValue(name.getComponentName(), out ExtensionFunctionDefinition d) && d.getArgumentTypes().Length == name.getArity() ? d : null;

        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            ExtensionFunctionDefinition definition = lookup(functionName);
            if (definition == null)
            {
                return null;
            }
            // Each static call gets its own call object, linked back to its definition.
            ExtensionFunctionCall function = definition.makeCallExpression();
            function.setDefinition(definition);
            IntegratedFunctionCall call = new IntegratedFunctionCall(definition.getFunctionQName(), function);
            call.setArguments(staticArgs);
            return call;
        }

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) => lookup(functionName)?.asFunction(functionName.getArity());

        public FunctionLibrary copy()
        {
            IntegratedFunctionLibrary copy = new IntegratedFunctionLibrary();
            foreach (ExtensionFunctionDefinition d in functions.Values)
            {
                // The new library has its own dictionary, so later registrations on either library
                // do not affect the other.
                copy.registerFunction(d);
            }
            return copy;
        }
    }
}
