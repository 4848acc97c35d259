namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;

    /// <summary>An expression made of two operands and an operator, such as a comparison or arithmetic.</summary>
    public abstract class BinaryExpression : Expression
    {
        private readonly Operand lhs;
        private readonly Operand rhs;
        protected OperatorSymbol @operator;

        protected BinaryExpression(Expression p0, OperatorSymbol op, Expression p1)
        {
            @operator = op;
            // getOperandRole is virtual and called from this constructor, so an override runs
            // before the subclass constructor body. It must not rely on subclass fields.
            lhs = new Operand(this, p0, getOperandRole(0));
            rhs = new Operand(this, p1, getOperandRole(1));
            // The expression takes the location of its first operand.
            ExpressionTool.copyLocationInfo(p0, this);
        }

        /// <summary>The role of the first (0) or second (1) operand; by default a single atomic value.</summary>
        protected virtual OperandRole getOperandRole(int arg) => OperandRole.SINGLE_ATOMIC;

        public Expression getLhsExpression() => lhs.getChildExpression();

        public Expression getRhsExpression() => rhs.getChildExpression();

        public OperatorSymbol getOperator() => @operator;

        /// <summary>The operator as written in exported code (its XPath form, e.g. "=" or "idiv").</summary>
        public static string operatorName(OperatorSymbol op) => op switch
        {
            OperatorSymbol.OR => "or", OperatorSymbol.AND => "and", OperatorSymbol.EQUALS => "=",
            OperatorSymbol.NE => "!=", OperatorSymbol.LT => "<", OperatorSymbol.GT => ">",
            OperatorSymbol.LE => "<=", OperatorSymbol.GE => ">=", OperatorSymbol.FEQ => "eq",
            OperatorSymbol.FNE => "ne", OperatorSymbol.FLT => "lt", OperatorSymbol.FGT => "gt",
            OperatorSymbol.FLE => "le", OperatorSymbol.FGE => "ge", OperatorSymbol.IS => "is",
            OperatorSymbol.PRECEDES => "<<", OperatorSymbol.FOLLOWS => ">>", OperatorSymbol.CONCAT => "||",
            OperatorSymbol.TO => "to", OperatorSymbol.PLUS => "+", OperatorSymbol.MINUS => "-",
            OperatorSymbol.MULT => "*", OperatorSymbol.DIV => "div", OperatorSymbol.IDIV => "idiv",
            OperatorSymbol.MOD => "mod", OperatorSymbol.UNION => "union", OperatorSymbol.INTERSECT => "intersect",
            OperatorSymbol.EXCEPT => "except", _ => "otherwise"
        };

        /// <summary>Export as an element with the operator in its "op" attribute and the two operands.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("op", operatorName(@operator));
            getLhsExpression().export(@out);
            getRhsExpression().export(@out);
            @out.endElement();
        }

        public override IEnumerable<Operand> operands() => operandList(lhs, rhs);

        public override bool Equals(object other)
        {
            // The runtime classes must match exactly, so an instance of a subclass never equals an
            // instance of its base class.
            return other is BinaryExpression b && b.GetType() == GetType() && b.@operator == @operator
                && getLhsExpression().isEqual(b.getLhsExpression()) && getRhsExpression().isEqual(b.getRhsExpression());
        }

        protected internal override int computeHashCode()
        {
            // Weighting the left operand by 7 means that swapping the operands usually changes the
            // hash.
            return (GetType().GetHashCode() * 31 + (int)@operator) * 31 + getLhsExpression().GetHashCode() * 7
                + getRhsExpression().GetHashCode();
        }
    }
}
