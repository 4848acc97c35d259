namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A function declared in a query prolog: its name, parameters, result type, annotations and body as parsed,
    /// and the <see cref="UserFunction"/> that calls are bound to (made when the function is declared, and
    /// given its compiled body once the whole query has been read).
    /// </summary>
    public class XQueryFunction
    {
        private StructuredQName functionName;
        private readonly List<UserFunctionParameter> arguments = new List<UserFunctionParameter>();
        private SequenceType resultType = SequenceType.ANY_SEQUENCE;
        private Expression body;
        private AnnotationList annotations = AnnotationList.EMPTY;
        private QueryModule staticContext;
        private Location location = Loc.NONE;
        private UserFunction compiledFunction;
        private bool compiled;

        public StructuredQName getFunctionName() => functionName;

        public void setFunctionName(StructuredQName name)
        {
            functionName = name;
        }

        public void addArgument(UserFunctionParameter argument)
        {
            arguments.Add(argument);
        }

        public UserFunctionParameter[] getParameterDefinitions() => arguments.ToArray();

        public SequenceType[] getArgumentTypes() => arguments.ConvertAll(a => a.getRequiredType()).ToArray();

        public int getNumberOfParameters() => arguments.Count;

        public SequenceType getResultType() => resultType;

        public void setResultType(SequenceType type)
        {
            resultType = type;
        }

        public void setBody(Expression body)
        {
            this.body = body;
        }

        public void setAnnotations(AnnotationList list)
        {
            annotations = list;
        }

        public bool isPrivate() => annotations.includes(Annotation.PRIVATE);

        public bool isUpdating() => annotations.includes(Annotation.UPDATING);

        /// <summary>The module that declares the function.</summary>
        public QueryModule getStaticContext() => staticContext;

        public void setStaticContext(QueryModule module)
        {
            staticContext = module;
        }

        public Location getLocation() => location;

        public void setLocation(Location location)
        {
            this.location = location;
        }

        /// <summary>The name and arity, identifying the function among those of a query.</summary>
        public SymbolicName.F getIdentificationKey() => new SymbolicName.F(functionName, arguments.Count);

        /// <summary>The function that calls are bound to.</summary>
        public UserFunction getUserFunction() => compiledFunction;

        /// <summary>Make the given function (perhaps already the target of forward references) the one this declaration defines.</summary>
        public void setUserFunction(UserFunction function)
        {
            compiledFunction = function;
            function.setFunctionName(functionName);
            function.setParameterDefinitions(getParameterDefinitions());
            function.setResultType(resultType);
            function.setAnnotations(annotations);
        }

        /// <summary>
        /// Type-check the body (without a focus) against the declared result type, optimize it, and give the
        /// function its body and stack frame: the parameters first, then the local variables.
        /// </summary>
        public void compile()
        {
            if (compiled)
            {
                return;
            }
            compiled = true;
            body.checkForUpdatingSubexpressions();
            if (isUpdating() ? ExpressionTool.isNotAllowedInUpdatingContext(body) : body.isUpdatingExpression())
            {
                throw isUpdating() ? new XPathException("The body of an updating function must be an updating expression", "XUST0002", location)
                    : new XPathException("The body of a function not declared updating must not be an updating expression", "XUST0001", location);
            }
            ExpressionVisitor visitor = ExpressionVisitor.make(staticContext);
            ContextItemStaticInfo noFocus = new ContextItemStaticInfo(ErrorType.getInstance(), Optionality.ABSENT);
            Expression exp = body.simplify().typeCheck(visitor, noFocus);
            exp = new TypeChecker().staticTypeCheck(exp, resultType,
                () => new RoleDiagnostic(RoleDiagnostic.FUNCTION_RESULT, functionName.getDisplayName(), 0), visitor);
            exp = exp.optimize(visitor, noFocus);
            SlotManager map = new SlotManager(arguments.Count);
            ExpressionTool.allocateSlots(exp, arguments.Count, map);
            compiledFunction.setBody(exp);
            compiledFunction.setStackFrameMap(map);
        }
    }
}
