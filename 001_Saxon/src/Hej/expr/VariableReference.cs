namespace Saxon.Hej.expr
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A reference to a variable ($name): evaluates to the value of the binding it is fixed up to.
    /// Until it is bound, only its name is known.
    /// </summary>
    public abstract class VariableReference : Expression, BindingReference
    {
        protected Binding binding;
        protected SequenceType staticType;
        protected GroundedValue constantValue;
        private StructuredQName variableName;
        private bool inLoop;

        protected VariableReference(StructuredQName name)
        {
            variableName = name;
        }

        protected VariableReference(Binding binding)
        {
            variableName = binding.getVariableQName();
            fixup(binding);
        }

        /// <summary>Bind the reference to its declaration.</summary>
        public virtual void fixup(Binding newBinding)
        {
            binding = newBinding;
            if (newBinding != null)
            {
                variableName = newBinding.getVariableQName();
            }
            resetLocalStaticProperties();
        }

        public virtual Binding getBinding() => binding;

        public StructuredQName getVariableName() => variableName;

        /// <summary>The variable name in Q{uri}local form.</summary>
        public string getEQName() => variableName.getEQName();

        /// <summary>The variable name as a lexical QName, for messages.</summary>
        public string getDisplayName() => variableName.getDisplayName();

        /// <summary>
        /// Record what is known of the variable's value at compile time: its type, its value if it
        /// is a constant, and the special properties of the expression that computes it.
        /// </summary>
        public void setStaticType(SequenceType type, GroundedValue value, int properties)
        {
            staticType = type ?? SequenceType.ANY_SEQUENCE;
            constantValue = value;
            int dependencies = getDependencies();
            staticProperties = (properties & ~StaticProperty.CARDINALITY_MASK & ~StaticProperty.DEPENDENCY_MASK)
                | staticType.getCardinality() | dependencies;
        }

        /// <summary>Note that the reference is evaluated repeatedly, within a loop, relative to its binding.</summary>
        public void setInLoop(bool inLoop)
        {
            this.inLoop = inLoop;
        }

        public bool isInLoop() => inLoop;

        public override ItemType getItemType()
        {
            if (staticType != null)
            {
                return staticType.getPrimaryType();
            }
            return binding?.getRequiredType()?.getPrimaryType() ?? AnyItemType.INSTANCE;
        }

        protected internal override int computeCardinality()
        {
            if (staticType != null)
            {
                return staticType.getCardinality();
            }
            SequenceType declared = binding?.getRequiredType();
            return declared == null ? StaticProperty.ALLOWS_ZERO_OR_MORE : declared.getCardinality();
        }

        protected internal override int computeSpecialProperties() => StaticProperty.NO_NODES_NEWLY_CREATED;

        public override int getIntrinsicDependencies()
        {
            if (binding == null || !binding.isGlobal())
            {
                return StaticProperty.DEPENDS_ON_LOCAL_VARIABLES;
            }
            return binding.isAssignable() ? StaticProperty.DEPENDS_ON_ASSIGNABLE_GLOBALS : 0;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD | PROCESS_METHOD;

        public override string getExpressionName() => "varRef";

        /// <summary>Export as an element naming the variable referenced.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", variableName);
            @out.endElement();
        }

        public override string getStreamerName() => "VariableReference";

        /// <summary>The value of the variable in the given dynamic context.</summary>
        public virtual Sequence evaluateVariable(XPathContext c) => constantValue ?? (Sequence)binding.evaluateVariable(c);

        public override Item evaluateItem(XPathContext context) => evaluateVariable(context).head();

        public override SequenceIterator iterate(XPathContext context) => evaluateVariable(context).iterate();

        public override void process(Outputter output, XPathContext context)
        {
            SequenceIterator iter = iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                output.append(item, getLocation(), ReceiverOption.ALL_NAMESPACES);
            }
        }

        /// <summary>Copy the properties known of this reference to a copy of it.</summary>
        protected void copyPropertiesTo(VariableReference copy)
        {
            copy.variableName = variableName;
            copy.staticType = staticType;
            copy.constantValue = constantValue;
            copy.inLoop = inLoop;
            ExpressionTool.copyLocationInfo(this, copy);
        }

        /// <summary>Two references are equal if they are bound to the same declaration.</summary>
        public override bool Equals(object other)
        {
            return other is VariableReference v && v.GetType() == GetType() && binding != null && ReferenceEquals(binding, v.binding);
        }

        protected internal override int computeHashCode()
        {
            return binding == null ? variableName.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(binding);
        }

        public override string toShortString() => "$" + getDisplayName();
    }
}
