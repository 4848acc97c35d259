namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Base of the built-in functions. An instance is one function at one arity; its signature and
    /// properties come from the <see cref="BuiltInFunctionSet.Entry"/> it was made from.
    /// </summary>
    public abstract class SystemFunction : AbstractFunction
    {
        private int arity;
        private BuiltInFunctionSet.Entry details;
        private RetainedStaticContext retainedStaticContext;

        public override int getArity() => arity;

        /// <summary>Sets the arity; the details become those the function's set registers at that arity, if it has them.</summary>
        public void setArity(int arity)
        {
            this.arity = arity;
            if (details != null && details.arity != arity)
            {
                details = details.functionSet?.getFunctionDetails(details.name.getLocalPart(), arity) ?? details;
            }
        }

        public BuiltInFunctionSet.Entry getDetails() => details;

        public void setDetails(BuiltInFunctionSet.Entry entry)
        {
            details = entry;
        }

        public RetainedStaticContext getRetainedStaticContext() => retainedStaticContext;

        public void setRetainedStaticContext(RetainedStaticContext rsc)
        {
            retainedStaticContext = rsc;
        }

        public string getStaticBaseUriString() => retainedStaticContext?.getStaticBaseUriString();

        public override StructuredQName getFunctionName() => details.name;

        /// <summary>Export the function item (in a literal) as an fnRef element with its name and arity.</summary>
        public void export(trace.ExpressionPresenter @out)
        {
            @out.startElement("fnRef");
            @out.emitAttribute("name", getFunctionName());
            @out.emitAttribute("arity", getArity().ToString());
            @out.endElement();
        }

        /// <summary>The name and arity, e.g. fn:concat#3.</summary>
        public override string getDescription() => details.name.getDisplayName() + "#" + arity;

        /// <summary>Built-in functions deliver results of their declared type, so results need no checking.</summary>
        public override bool isTrustedResultType() => true;

        public override FunctionItemType getFunctionItemType()
        {
            return new SpecificFunctionType(details.argumentTypes, SequenceType.makeSequenceType(details.itemType, details.cardinality));
        }

        /// <summary>The static item type of a call with these arguments; by default the declared result type.</summary>
        public virtual ItemType getResultItemType(Expression[] args) => details.itemType;

        /// <summary>
        /// The static cardinality of a call with these arguments: the declared one, except that a function
        /// whose result is empty only for an empty first argument cannot return empty when that argument is never empty.
        /// </summary>
        public virtual int getCardinality(Expression[] args)
        {
            int card = details.cardinality;
            if ((details.properties & BuiltInFunctionSet.CARD0) != 0 && !Cardinality.allowsZero(args[0].getCardinality()))
            {
                card &= ~StaticProperty.ALLOWS_ZERO;
            }
            return card;
        }

        /// <summary>The parts of the focus a call depends on beyond its arguments, as its CITEM, POSN and LAST properties say.</summary>
        public virtual int getIntrinsicDependencies()
        {
            int p = details.properties;
            return ((p & BuiltInFunctionSet.CITEM) != 0 ? StaticProperty.DEPENDS_ON_CONTEXT_ITEM : 0)
                | ((p & BuiltInFunctionSet.POSN) != 0 ? StaticProperty.DEPENDS_ON_POSITION : 0)
                | ((p & BuiltInFunctionSet.LAST) != 0 ? StaticProperty.DEPENDS_ON_LAST : 0);
        }

        /// <summary>Special properties (StaticProperty) of a call with these arguments; by default none.</summary>
        public virtual int getSpecialProperties(Expression[] arguments) => 0;

        public override OperandRole[] getOperandRoles()
        {
            OperandRole[] roles = new OperandRole[arity];
            for (int i = 0; i < arity; i++)
            {
                roles[i] = new OperandRole(0, details.usage[i], details.argumentTypes[i] ?? SequenceType.ANY_SEQUENCE);
            }
            return roles;
        }

        /// <summary>Name of the streaming implementation of this function, or null if it has none.</summary>
        public virtual string getStreamerName() => null;

        /// <summary>The elaborator for a call on this function; the default evaluates the call through its own iterate and evaluateItem.</summary>
        public virtual expr.elab.Elaborator getElaborator() => new expr.elab.FallbackElaborator();

        /// <summary>A static call on this function with the given arguments.</summary>
        public virtual Expression makeFunctionCall(params Expression[] arguments)
        {
            SystemFunctionCall call = new SystemFunctionCall(this, arguments);
            if (retainedStaticContext != null)
            {
                call.setRetainedStaticContext(retainedStaticContext);
            }
            return call;
        }

        /// <summary>
        /// A rewrite of a call on this function with these (already optimized) arguments, or null
        /// if the function has no special optimization and the call stays as it is.
        /// </summary>
        public virtual Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
        {
            return null;
        }

        /// <summary>The string value of an optional argument: a zero-length string if the argument is empty.</summary>
        protected static UnicodeString stringArg(Sequence arg)
        {
            Item item = arg.head();
            return item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue();
        }

        /// <summary>The string value of the context item, for a function whose omitted argument is string(.).</summary>
        /// <exception cref="trans.XPathException">XPDY0002 if there is no context item</exception>
        protected UnicodeString contextString(XPathContext context)
        {
            Item item = context.getContextItem();
            if (item == null)
            {
                throw new trans.XPathException("The context item for " + getDescription() + " is absent", "XPDY0002", context);
            }
            return item.getUnicodeStringValue();
        }

        /// <summary>The QName that a name argument of an XSLT function gives, read in the static context.</summary>
        /// <exception cref="trans.XPathException">the given code if the name is not a valid lexical QName or EQName</exception>
        protected StructuredQName qNameArg(string name, bool useDefault, string what, string code, XPathContext context)
        {
            try
            {
                return StructuredQName.fromLexicalQName(name, useDefault, 1, getRetainedStaticContext());
            }
            catch (trans.XPathException)
            {
                throw new trans.XPathException("Invalid " + what + " name " + trans.Err.wrap(name), code, context);
            }
        }

        /// <summary>The built-in function of this name and arity, bound to the static context; null if there is none.</summary>
        public static SystemFunction makeFunction(string name, RetainedStaticContext rsc, int arity)
        {
            SystemFunction f = rsc.getConfiguration().makeSystemFunction(name, arity);
            f?.setRetainedStaticContext(rsc);
            return f;
        }

        /// <summary>A static call on the built-in function of this name with these arguments; null if there is no such function.</summary>
        public static Expression makeCall(string name, RetainedStaticContext rsc, params Expression[] arguments)
        {
            return makeFunction(name, rsc, arguments.Length)?.makeFunctionCall(arguments);
        }

        /// <summary>Calls a function item dynamically, in the context the function asks for, coercing each argument to its parameter type.</summary>
        public static Sequence dynamicCall(FunctionItem f, XPathContext context, Sequence[] args)
        {
            SequenceType[] types = f.getFunctionItemType().getArgumentTypes();
            for (int i = 0; types != null && i < args.Length; i++)
            {
                int n = i;
                if (types[i] != null)
                {
                    args[i] = type.coercion.CoercionRules.forVersion(context.getConfiguration(), 31).coerce(args[i], types[i], SequenceType.ANY_SEQUENCE,
                        context.getConfiguration(), () => new RoleDiagnostic(RoleDiagnostic.FUNCTION, f.getDescription(), n), Loc.NONE);
                }
            }
            return f.call(f.makeNewContext(context, null), args);
        }

        public override bool Equals(object obj) =>
            obj is SystemFunction f && f.GetType() == GetType() && f.arity == arity && f.details == details;

        public override int GetHashCode() => GetType().GetHashCode() ^ arity;
    }
}
