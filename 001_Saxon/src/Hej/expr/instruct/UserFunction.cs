namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A function written in the language (an inline function, or a function declared in a query or stylesheet):
    /// a body evaluated in a stack frame of its own, whose first slots hold the parameters. It is the actor of a
    /// function component, and itself a function item; the caller supplies arguments already coerced to the
    /// parameter types.
    /// </summary>
    public class UserFunction : Actor, FunctionItem
    {
        private StructuredQName functionName;
        private UserFunctionParameter[] parameterDefinitions = new UserFunctionParameter[0];
        private SequenceType resultType = SequenceType.ANY_SEQUENCE;
        private query.AnnotationList annotations = query.AnnotationList.EMPTY;
        private trans.FunctionStreamability declaredStreamability = trans.FunctionStreamability.UNCLASSIFIED;

        /// <summary>The function name, or null for an inline function.</summary>
        public StructuredQName getFunctionName() => functionName;

        public override SymbolicName getSymbolicName() => new SymbolicName.F(functionName, getArity());

        public void setFunctionName(StructuredQName name)
        {
            functionName = name;
        }

        public UserFunctionParameter[] getParameterDefinitions() => parameterDefinitions;

        public void setParameterDefinitions(UserFunctionParameter[] parameters)
        {
            parameterDefinitions = parameters;
        }

        public int getNumberOfParameters() => parameterDefinitions.Length;

        public int getArity() => parameterDefinitions.Length;

        /// <summary>The fewest arguments a call may supply: every parameter is required.</summary>
        public int getMinimumArity() => parameterDefinitions.Length;

        public SequenceType getArgumentType(int n) => parameterDefinitions[n].getRequiredType();

        public SequenceType getResultType() => resultType;

        public void setResultType(SequenceType type)
        {
            resultType = type;
        }

        public query.AnnotationList getAnnotations() => annotations;

        public void setAnnotations(query.AnnotationList list)
        {
            annotations = list;
        }

        public trans.FunctionStreamability getDeclaredStreamability() => declaredStreamability;

        public void setDeclaredStreamability(trans.FunctionStreamability streamability)
        {
            declaredStreamability = streamability;
        }

        /// <summary>Whether calls may create new nodes each time (xsl:function new-each-time): yes is PROACTIVE, maybe ELIDABLE, no DETERMINISTIC.</summary>
        public enum Determinism { DETERMINISTIC, PROACTIVE, ELIDABLE }

        private Determinism determinism = Determinism.PROACTIVE;
        private Saxon.Ejava.util.Optional<bool> inlineable = Saxon.Ejava.util.Optional<bool>.empty();
        private bool inlined;

        public Determinism getDeterminism() => determinism;

        public void setDeterminism(Determinism determinism)
        {
            this.determinism = determinism;
        }

        /// <summary>True if results of calls are kept and reused (a memo function).</summary>
        public virtual bool isMemoFunction() => false;

        /// <summary>Whether calls may be replaced by the body, once the optimizer has decided; empty before.</summary>
        public Saxon.Ejava.util.Optional<bool> isInlineable() => inlineable;

        public void setInlineable(bool inline)
        {
            inlineable = Saxon.Ejava.util.Optional<bool>.of(inline);
        }

        /// <summary>Note that a call on the function has been replaced by its body.</summary>
        public void markAsInlined()
        {
            inlined = true;
        }

        /// <summary>Make the function ready to be called on a streamed argument; nothing to do unless a subclass can stream.</summary>
        public virtual void prepareForStreaming()
        {
        }

        /// <summary>The retained static context of the body.</summary>
        public RetainedStaticContext getRetainedStaticContext() => body?.getRetainedStaticContext();

        public FunctionItemType getFunctionItemType() =>
            new SpecificFunctionType(System.Array.ConvertAll(parameterDefinitions, p => p.getRequiredType()), resultType);

        public string getDescription() =>
            (functionName == null ? "anonymous function" : functionName.getDisplayName()) + "#" + getArity();

        /// <summary>
        /// Evaluate the body with the arguments in the parameter slots of a new stack frame, and no focus;
        /// the function's component, if it has one, is the current component.
        /// </summary>
        public virtual Sequence call(XPathContext context, Sequence[] arguments)
        {
            XPathContextMajor c = context.newCleanContext();
            c.setStackFrame(getStackFrameMap(), (Sequence[])arguments.Clone());
            if (getDeclaringComponent() != null)
            {
                c.setCurrentComponent(getInvokedComponent(context));
            }
            return ExpressionTool.eagerEvaluate(body, c);
        }

        /// <summary>Export as a function element with its name, result type, parameters (each an arg element) and body; flag m for a memo function.</summary>
        public override void export(trace.ExpressionPresenter presenter)
        {
            presenter.startElement("function");
            presenter.emitAttribute("name", functionName);
            presenter.emitAttribute("as", resultType.toExportString());
            presenter.emitAttribute("slots", getStackFrameMap().getNumberOfVariables().ToString());
            presenter.emitAttribute("flags", this is MemoFunction ? "m" : "");
            foreach (UserFunctionParameter p in parameterDefinitions)
            {
                presenter.startElement("arg");
                presenter.emitAttribute("name", p.getVariableQName());
                presenter.emitAttribute("as", p.getRequiredType().toExportString());
                presenter.endElement();
            }
            body.export(presenter);
            presenter.endElement();
        }

        public bool isMap() => false;

        public bool isArray() => false;

        public Genre getGenre() => Genre.FUNCTION;

        /// <summary>Every argument is absorbed: evaluated in full before the call.</summary>
        public OperandRole[] getOperandRoles() => System.Array.ConvertAll(parameterDefinitions, p => new OperandRole(0, OperandUsage.ABSORPTION));

        public XPathContext makeNewContext(XPathContext callingContext, ContextOriginator originator) => callingContext;

        public bool isTrustedResultType() => false;

        public AtomicSequence atomize() => throw new XPathException("Cannot atomize a function item (" + getDescription() + ")", "FOTY0013");

        public UnicodeString getUnicodeStringValue() =>
            throw new UncheckedXPathException("A function item (" + getDescription() + ") has no string value", "FOTY0014");

        public override string ToString() => getDescription();
    }
}
