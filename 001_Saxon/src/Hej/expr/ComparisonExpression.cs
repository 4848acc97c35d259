namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;

    /// <summary>A comparison of two operands: a value comparison, a general comparison, or a comparison with a constant.</summary>
    public interface ComparisonExpression
    {
        Expression getLhsExpression();

        Expression getRhsExpression();

        /// <summary>The operator applied to each pair of atomic values (FEQ, FNE, FLT...).</summary>
        OperatorSymbol getSingletonOperator();

        AtomicComparer getAtomicComparer();

        StringCollator getStringCollator();

        /// <summary>True if an untypedAtomic operand is converted to the type of the other operand rather than to xs:string.</summary>
        bool convertsUntypedToOther();
    }
}
