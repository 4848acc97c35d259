namespace Saxon.Hej.expr
{
    using Saxon.Hej.value;

    /// <summary>
    /// The role an operand plays in its parent expression: whether the parent evaluates it with
    /// a new focus, whether it is evaluated once or repeatedly, whether it is a higher-order
    /// operand, and how the parent uses its value.
    /// </summary>
    public class OperandRole
    {
        /// <summary>The parent sets a new focus (each item of another operand) for this operand.</summary>
        public const int SETS_NEW_FOCUS = 1;
        /// <summary>The operand may be evaluated more than once for one evaluation of the parent.</summary>
        public const int HIGHER_ORDER = 2;
        /// <summary>The parent uses this operand's items as the focus for another operand.</summary>
        public const int USES_NEW_FOCUS = 4;
        /// <summary>The focus of the operand is not the focus of the parent, nor set from a sibling.</summary>
        public const int HAS_SPECIAL_FOCUS_RULES = 8;
        /// <summary>The operand is one of several alternatives, of which one is evaluated.</summary>
        public const int IN_CHOICE_GROUP = 16;
        /// <summary>The operand must stay an expression of its kind, so it may not be replaced by a variable reference.</summary>
        public const int CONSTRAINED_CLASS = 32;

        public static readonly OperandRole SAME_FOCUS_ACTION = new OperandRole(0, OperandUsage.TRANSMISSION);
        public static readonly OperandRole FOCUS_CONTROLLING_SELECT = new OperandRole(USES_NEW_FOCUS, OperandUsage.INSPECTION);
        public static readonly OperandRole FOCUS_CONTROLLED_ACTION = new OperandRole(SETS_NEW_FOCUS | HIGHER_ORDER, OperandUsage.TRANSMISSION);
        public static readonly OperandRole INSPECT = new OperandRole(0, OperandUsage.INSPECTION);
        public static readonly OperandRole NAVIGATE = new OperandRole(0, OperandUsage.NAVIGATION);
        public static readonly OperandRole SINGLE_ATOMIC = new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_ATOMIC);
        public static readonly OperandRole ATOMIC_SEQUENCE = new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.ATOMIC_SEQUENCE);

        private readonly int properties;
        private readonly OperandUsage usage;
        private readonly SequenceType requiredType;

        public OperandRole(int properties, OperandUsage usage) : this(properties, usage, SequenceType.ANY_SEQUENCE)
        {
        }

        /// <summary>A role whose operand must have a value of <paramref name="requiredType"/>.</summary>
        public OperandRole(int properties, OperandUsage usage, SequenceType requiredType)
        {
            this.properties = properties;
            this.usage = usage;
            this.requiredType = requiredType;
        }

        public SequenceType getRequiredType() => requiredType;

        public int getProperties() => properties;

        public OperandUsage getUsage() => usage;

        public bool setsNewFocus() => (properties & SETS_NEW_FOCUS) != 0;

        public bool hasSpecialFocusRules() => (properties & HAS_SPECIAL_FOCUS_RULES) != 0;

        /// <summary>True if the operand is evaluated with the parent's own focus.</summary>
        public bool hasSameFocus() => (properties & (SETS_NEW_FOCUS | HAS_SPECIAL_FOCUS_RULES)) == 0;

        public bool isHigherOrder() => (properties & HIGHER_ORDER) != 0;

        public bool isConstrainedClass() => (properties & CONSTRAINED_CLASS) != 0;

        public bool isInChoiceGroup() => (properties & IN_CHOICE_GROUP) != 0;

        /// <summary>True if the operand may be evaluated more than once per evaluation of the parent.</summary>
        public bool isEvaluatedRepeatedly() => (properties & HIGHER_ORDER) != 0;
    }
}
