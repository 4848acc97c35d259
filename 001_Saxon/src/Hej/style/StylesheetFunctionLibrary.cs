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
            XSLFunction fn = module.getFunction(functionName) ?? module.getUsedFunction(functionName);
            if (fn == null || keywords != null && keywords.Count > 0)
            {
                return null;
            }
            UserFunctionCall call = new UserFunctionCall();
            call.setFunctionName(functionName.getComponentName());
            call.setFunction(fn.getCompiledFunction());
            call.setArguments(staticArgs);
            return call;
        }

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) => (module.getFunction(functionName) ?? module.getUsedFunction(functionName))?.getCompiledFunction();

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) =>
            (module.getFunction(functionName) ?? module.getUsedFunction(functionName)) != null;

        public FunctionLibrary copy() => this;
    }
}
