namespace Saxon.Hej.expr
{
    /// <summary>
    /// The link between an expression and one of its direct subexpressions, recording the role
    /// the subexpression plays. Replacing the child through the operand keeps the tree's parent
    /// pointers and the parent's cached static properties right.
    /// </summary>
    public sealed class Operand
    {
        private readonly Expression parentExpression;
        private Expression childExpression;
        private OperandRole role;

        public Operand(Expression parentExpression, Expression childExpression, OperandRole role)
        {
            this.parentExpression = parentExpression;
            this.role = role;
            setChildExpression(childExpression);
        }

        public Expression getParentExpression() => parentExpression;

        public Expression getChildExpression() => childExpression;

        /// <summary>Replace the child, making this operand's parent its parent.</summary>
        public void setChildExpression(Expression childExpression)
        {
            if (childExpression == this.childExpression)
            {
                return;
            }
            this.childExpression = childExpression;
            if (childExpression != null)
            {
                parentExpression.adoptChildExpression(childExpression);
            }
            parentExpression.resetLocalStaticProperties();
        }

        public OperandRole getOperandRole() => role;

        public void setOperandRole(OperandRole role)
        {
            this.role = role;
        }

        public OperandUsage getUsage() => role.getUsage();

        public bool hasSameFocus() => role.hasSameFocus();

        public bool setsNewFocus() => role.setsNewFocus();

        public bool hasSpecialFocusRules() => role.hasSpecialFocusRules();

        public bool isHigherOrder() => role.isHigherOrder();

        public bool isEvaluatedRepeatedly() => role.isEvaluatedRepeatedly();

        public bool isInChoiceGroup() => role.isInChoiceGroup();
    }
}
