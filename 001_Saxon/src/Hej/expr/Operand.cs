namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The link between an expression and one of its direct subexpressions, recording the role
    /// the subexpression plays. Replacing the child through the operand keeps the tree's parent
    /// pointers and the parent's cached static properties right.
    /// </summary>
    public sealed class Operand : IEnumerable<Operand>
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

        public void setUsage(OperandUsage usage)
        {
            if (usage != role.getUsage())
            {
                role = new OperandRole(role.getProperties(), usage, role.getRequiredType());
            }
        }

        /// <summary>
        /// The usage of an operand implied by its required item type: atomic values are absorbed,
        /// XML nodes navigated, and anything else (functions, maps, arrays, item()) inspected.
        /// </summary>
        public static OperandUsage typeDeterminedUsage(ItemType type)
        {
            switch (type.getGenre())
            {
                case Genre.ATOMIC:
                    return OperandUsage.ABSORPTION;
                case Genre.XNODE:
                    return OperandUsage.NAVIGATION;
                default:
                    return OperandUsage.INSPECTION;
            }
        }

        /// <summary>The type the operand's value must have, as its role requires.</summary>
        public SequenceType getRequiredType() => role.getRequiredType();

        /// <summary>Type-checks the child expression, replacing it by the result.</summary>
        public void typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            setChildExpression(childExpression.typeCheck(visitor, contextInfo));
        }

        /// <summary>Optimizes the child expression, replacing it by the result.</summary>
        public void optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            setChildExpression(childExpression.optimize(visitor, contextInfo));
        }

        public bool hasSameFocus() => role.hasSameFocus();

        public bool setsNewFocus() => role.setsNewFocus();

        public bool hasSpecialFocusRules() => role.hasSpecialFocusRules();

        public bool isHigherOrder() => role.isHigherOrder();

        public bool isEvaluatedRepeatedly() => role.isEvaluatedRepeatedly();

        public bool isInChoiceGroup() => role.isInChoiceGroup();

        /// <summary>An operand is also the sequence of operands holding just itself.</summary>
        public IEnumerator<Operand> GetEnumerator()
        {
            yield return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
