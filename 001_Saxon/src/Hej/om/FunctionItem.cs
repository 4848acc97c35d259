namespace Saxon.Hej.om
{
    using Saxon.Hej.expr;
    using Saxon.Hej.type;

    /// <summary>An item that is a function: it has an arity, a type and optionally a name, and can be called.</summary>
    public interface FunctionItem : Item, Callable
    {
        bool isMap();

        bool isArray();

        FunctionItemType getFunctionItemType();

        /// <summary>The function name, or null for an anonymous function.</summary>
        StructuredQName getFunctionName();

        int getArity();

        /// <summary>How the function uses each of its arguments.</summary>
        OperandRole[] getOperandRoles();

        /// <summary>The context to use when the function is called dynamically from the given context.</summary>
        XPathContext makeNewContext(XPathContext callingContext, ContextOriginator originator);

        string getDescription();

        /// <summary>True if the result is known to conform to the declared result type, so it need not be checked.</summary>
        bool isTrustedResultType();

        /// <summary>The annotations of the function (such as %private); none unless the function was declared with some.</summary>
        query.AnnotationList getAnnotations() => query.AnnotationList.EMPTY;
    }
}
