namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A view of a stylesheet's functions that shows only the public (and final) ones, as seen from outside the package.</summary>
    public class PublicStylesheetFunctionLibrary : FunctionLibrary
    {
        private readonly FunctionLibrary baseLibrary;

        public PublicStylesheetFunctionLibrary(FunctionLibrary baseLibrary)
        {
            this.baseLibrary = baseLibrary;
        }

        /// <summary>
        /// A base library that is not a stylesheet function library passes everything through.
        /// Otherwise a name with no function, or one that is not public or final, is hidden,
        /// because a null visibility fails the pattern.
        /// </summary>
        private bool isPublic(SymbolicName.F name) =>
            !(baseLibrary is StylesheetFunctionLibrary s) || s.getStylesheetModule().getFunction(name)?.getVisibility() is Visibility.PUBLIC or Visibility.FINAL;

        /// <summary>
        /// A hidden function behaves as if it did not exist: binding gives null.
        /// </summary>
        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons) =>
            isPublic(functionName) ? baseLibrary.bind(functionName, staticArgs, keywords, env, reasons) : null;

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) =>
            isPublic(functionName) ? baseLibrary.getFunctionItem(functionName, staticContext) : null;

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) =>
            isPublic(functionName) && baseLibrary.isAvailable(functionName, schema, languageLevel);

        /// <summary>
        /// The view holds only a read-only reference and no state of its own, so it is returned as
        /// is.
        /// </summary>
        public FunctionLibrary copy() => this;
    }
}
