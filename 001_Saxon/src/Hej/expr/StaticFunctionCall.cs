namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>A call on a function item known at compile time.</summary>
    public class StaticFunctionCall : FunctionCall
    {
        private readonly FunctionItem target;

        public StaticFunctionCall(FunctionItem target, Expression[] arguments)
        {
            this.target = target;
            setArguments(arguments);
        }

        public virtual FunctionItem getTargetFunction() => target;

        public override FunctionItem getTargetFunction(XPathContext context) => target;

        public override StructuredQName getFunctionName() => target.getFunctionName();

        /// <summary>
        /// Each argument's operand role is taken from the target function by position.
        /// </summary>
        protected override OperandRole getOperandRole(int i) => target.getOperandRoles()[i];

        /// <summary>Type-check the arguments, then apply the coercion rules to each for its declared type.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            SequenceType[] types = target.getFunctionItemType().getArgumentTypes();
            // Backwards-compatible checking applies only when the retained static context asks for
            // it; a null context means no.
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(getRetainedStaticContext()?.isBackwardsCompatibility() == true);
            // With no argument types nothing is coerced; a null type at a position leaves that
            // argument unchecked.
            for (int i = 0; types != null && i < getArity(); i++)
            {
                // Copied because the lambda captures it. Capturing i would see the loop's final
                // value when the diagnostic is built later.
                int n = i;
                if (types[i] != null)
                {
                    setArg(i, tc.staticTypeCheck(getArg(i), types[i],
                        () => new RoleDiagnostic(RoleDiagnostic.FUNCTION, getFunctionName()?.getDisplayName() ?? target.getDescription(), n), visitor));
                }
            }
            return this;
        }

        public override ItemType getItemType() => target.getFunctionItemType().getResultType().getPrimaryType();

        protected internal override int computeCardinality() => target.getFunctionItemType().getResultType().getCardinality();

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = copyArguments(rebindings);
            // The copy shares the same target function item; only the arguments are copied.
            StaticFunctionCall c = new StaticFunctionCall(target, args);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
