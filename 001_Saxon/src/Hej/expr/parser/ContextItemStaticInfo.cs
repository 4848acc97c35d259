namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>What is known at compile time about the context item: its type, and whether it may be absent.</summary>
    public class ContextItemStaticInfo
    {
        private readonly SequenceType sequenceType;
        private readonly Optionality optionality;
        private readonly bool parentless;
        private Expression contextSettingExpression;

        public ContextItemStaticInfo(ItemType itemType) : this(itemType, Optionality.REQUIRED)
        {
        }

        public ContextItemStaticInfo(ItemType itemType, Optionality optionality)
            : this(SequenceType.one(itemType), optionality)
        {
        }

        public ContextItemStaticInfo(SequenceType sequenceType, Optionality optionality) : this(sequenceType, optionality, false)
        {
        }

        /// <summary>
        /// <paramref name="parentless"/> says the context item, if a node, is known to have no parent.
        /// </summary>
        public ContextItemStaticInfo(SequenceType sequenceType, Optionality optionality, bool parentless)
        {
            this.sequenceType = sequenceType;
            this.optionality = optionality;
            this.parentless = parentless;
        }

        public ItemType getItemType() => sequenceType.getPrimaryType();

        /// <summary>Whether the context item is required, or may be absent.</summary>
        public Optionality getOptionality() => optionality;

        /// <summary>The expression that sets the focus for the expression being checked, if known.</summary>
        public Expression getContextSettingExpression() => contextSettingExpression;

        public void setContextSettingExpression(Expression expression)
        {
            contextSettingExpression = expression;
        }

        /// <summary>Record the expression that sets the focus, and return this object.</summary>
        public ContextItemStaticInfo withContextSetter(Expression expression)
        {
            contextSettingExpression = expression;
            return this;
        }

        /// <summary>Without streaming, the context item has no posture to record.</summary>
        public virtual void setContextPostureStriding()
        {
        }

        public virtual void setContextPostureGrounded()
        {
        }

        /// <summary>Without streaming, the strict streamability rules never apply.</summary>
        public virtual bool isStrictStreamabilityRules() => false;
    }
}
