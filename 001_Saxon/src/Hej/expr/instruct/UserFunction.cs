namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A function written in the language (an inline function, or a function declared in a query or stylesheet):
    /// a body evaluated in a stack frame of its own, whose first slots hold the parameters. It is itself a
    /// function item; the caller supplies arguments already coerced to the parameter types.
    /// </summary>
    public class UserFunction : AbstractFunction
    {
        private StructuredQName functionName;
        private Expression body;
        private UserFunctionParameter[] parameterDefinitions = new UserFunctionParameter[0];
        private SequenceType resultType = SequenceType.ANY_SEQUENCE;
        private SlotManager stackFrameMap;
        private query.AnnotationList annotations = query.AnnotationList.EMPTY;
        private trans.FunctionStreamability declaredStreamability = trans.FunctionStreamability.UNCLASSIFIED;

        /// <summary>The function name, or null for an inline function.</summary>
        public override StructuredQName getFunctionName() => functionName;

        public void setFunctionName(StructuredQName name)
        {
            functionName = name;
        }

        public Expression getBody() => body;

        public void setBody(Expression body)
        {
            this.body = body;
        }

        public UserFunctionParameter[] getParameterDefinitions() => parameterDefinitions;

        public void setParameterDefinitions(UserFunctionParameter[] parameters)
        {
            parameterDefinitions = parameters;
        }

        public int getNumberOfParameters() => parameterDefinitions.Length;

        public override int getArity() => parameterDefinitions.Length;

        public SequenceType getArgumentType(int n) => parameterDefinitions[n].getRequiredType();

        public SequenceType getResultType() => resultType;

        public void setResultType(SequenceType type)
        {
            resultType = type;
        }

        /// <summary>The slots of the function's stack frame: the parameters first, then the local variables of the body.</summary>
        public SlotManager getStackFrameMap() => stackFrameMap;

        public void setStackFrameMap(SlotManager map)
        {
            stackFrameMap = map;
        }

        public override query.AnnotationList getAnnotations() => annotations;

        public void setAnnotations(query.AnnotationList list)
        {
            annotations = list;
        }

        public trans.FunctionStreamability getDeclaredStreamability() => declaredStreamability;

        public void setDeclaredStreamability(trans.FunctionStreamability streamability)
        {
            declaredStreamability = streamability;
        }

        /// <summary>Make the function ready to be called on a streamed argument; nothing to do unless a subclass can stream.</summary>
        public virtual void prepareForStreaming()
        {
        }

        /// <summary>The retained static context of the body.</summary>
        public RetainedStaticContext getRetainedStaticContext() => body?.getRetainedStaticContext();

        public override FunctionItemType getFunctionItemType()
        {
            SequenceType[] args = new SequenceType[parameterDefinitions.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = parameterDefinitions[i].getRequiredType();
            }
            return new SpecificFunctionType(args, resultType);
        }

        public override string getDescription() =>
            (functionName == null ? "anonymous function" : functionName.getDisplayName()) + "#" + getArity();

        /// <summary>Evaluate the body with the arguments in the parameter slots of a new stack frame, and no focus.</summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            XPathContextMajor c = context.newCleanContext();
            c.setStackFrame(stackFrameMap ?? new SlotManager(arguments.Length), (Sequence[])arguments.Clone());
            return ExpressionTool.eagerEvaluate(body, c);
        }
    }
}
