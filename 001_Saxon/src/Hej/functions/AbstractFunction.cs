namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// Base of function items that are neither maps nor arrays: a function has no string value,
    /// cannot be atomized, and is called in the caller's context.
    /// </summary>
    public abstract class AbstractFunction : FunctionItem
    {
        public abstract Sequence call(XPathContext context, Sequence[] arguments);

        public abstract FunctionItemType getFunctionItemType();

        public abstract StructuredQName getFunctionName();

        public abstract int getArity();

        public abstract string getDescription();

        public virtual bool isMap() => false;

        public virtual bool isArray() => false;

        public Genre getGenre() => Genre.FUNCTION;

        /// <summary>By default every argument is absorbed: evaluated in full before the call.</summary>
        public virtual OperandRole[] getOperandRoles()
        {
            OperandRole[] roles = new OperandRole[getArity()];
            for (int i = 0; i < roles.Length; i++)
            {
                roles[i] = new OperandRole(0, OperandUsage.ABSORPTION);
            }
            return roles;
        }

        public virtual XPathContext makeNewContext(XPathContext callingContext, ContextOriginator originator) => callingContext;

        public virtual bool isTrustedResultType() => false;

        public virtual query.AnnotationList getAnnotations() => query.AnnotationList.EMPTY;

        public virtual AtomicSequence atomize()
        {
            throw new XPathException("Cannot atomize a function item (" + getDescription() + ")", "FOTY0013");
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            throw new UncheckedXPathException("A function item (" + getDescription() + ") has no string value", "FOTY0014");
        }

        public override string ToString() => getDescription();
    }
}
