namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>The functions declared by xsl:function in a stylesheet package, for calls and function references in its expressions.</summary>
    public class StylesheetFunctionLibrary : FunctionLibrary
    {
        private readonly PrincipalStylesheetModule module;

        public StylesheetFunctionLibrary(PrincipalStylesheetModule module)
        {
            this.module = module;
        }

        public PrincipalStylesheetModule getStylesheetModule() => module;

        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            expr.instruct.UserFunction fn = getFunction(functionName);
            if (fn == null || keywords != null && keywords.Count > 0)
            {
                return null;
            }
            UserFunctionCall call = new UserFunctionCall();
            call.setFunctionName(functionName.getComponentName());
            call.setFunction(fn);
            call.setArguments(staticArgs);
            return call;
        }

        /// <summary>
        /// The function of the package, or a visible one of a used package: one compiled from its xsl:function, or a
        /// function component of a package loaded from its exported form.
        /// </summary>
        private expr.instruct.UserFunction getFunction(SymbolicName.F functionName) =>
            (module.getFunction(functionName) ?? module.getUsedFunction(functionName))?.getCompiledFunction()
            ?? module.getUsedComponent(functionName)?.getActor() as expr.instruct.UserFunction;

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) => getFunction(functionName);

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) => getFunction(functionName) != null;

        public FunctionLibrary copy() => this;
    }
}
