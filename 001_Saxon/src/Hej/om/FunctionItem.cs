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

        /// <summary>
        /// Whether the function (not a map or array) is deep-equal to another by the 4.0 rules: it is the same
        /// function, a built-in function being the same as another instance of it with the same name and arity.
        /// </summary>
        bool deepEqual40(FunctionItem other, XPathContext context, functions.DeepEqual.DeepEqualOptions options) =>
            ReferenceEquals(this, other) || this is functions.SystemFunction && other is functions.SystemFunction
            && getArity() == other.getArity() && getFunctionName().Equals(other.getFunctionName());

        /// <summary>Whether the function is deep-equal to another, atomic values being compared by the matcher; as <see cref="deepEqual40"/>.</summary>
        bool deepEquals(FunctionItem other, XPathContext context, expr.sort.AtomicMatcher comparer, int flags) => deepEqual40(other, context, null);

        /// <summary>Writes the function item to an export file; a function item that is not a map or array cannot be exported.</summary>
        void export(trace.ExpressionPresenter @out) => throw new trans.XPathException("Cannot export the function item " + getDescription());
    }
}
