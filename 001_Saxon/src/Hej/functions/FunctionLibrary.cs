namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A source of functions, looked up by name and arity: for static calls and for named function references.</summary>
    public interface FunctionLibrary
    {
        /// <summary>
        /// A call on the named function with these arguments, or null if this library has no such function
        /// (adding to reasons, when not null, any explanation worth reporting).
        /// </summary>
        Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons);

        /// <summary>The named function as a function item, or null if this library has no such function.</summary>
        FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext);

        /// <summary>
        /// True if the library has the named function at a language level (31, 40...), constructor functions
        /// of the types of the schema included; by default, if it gives it as a function item without a static context.
        /// </summary>
        bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) => getFunctionItem(functionName, null) != null;

        /// <summary>A copy to which functions may be added independently of this one (the library itself if immutable).</summary>
        FunctionLibrary copy();
    }
}
