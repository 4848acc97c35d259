namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>An "and" or "or" expression over the effective boolean values of its operands, evaluated left to right with short-circuiting.</summary>
    public abstract class BooleanExpression : BinaryExpression
    {
        protected BooleanExpression(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        protected override OperandRole getOperandRole(int arg) => OperandRole.INSPECT;

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        /// <summary>Add the terms of a predicate to the list: the operands of nested "and" expressions, or the predicate itself.</summary>
        public static void listAndComponents(Expression exp, IList<Expression> list)
        {
            if (exp is AndExpression and)
            {
                listAndComponents(and.getLhsExpression(), list);
                listAndComponents(and.getRhsExpression(), list);
            }
            else
            {
                list.Add(exp);
            }
        }
    }
}
