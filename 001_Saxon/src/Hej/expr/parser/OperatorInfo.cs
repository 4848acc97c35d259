namespace Saxon.Hej.expr.parser
{
    /// <summary>Facts about operator symbols.</summary>
    public static class OperatorInfo
    {
        /// <summary>The operator that gives the same result with the operands swapped (&lt; for &gt;, lt for gt...).</summary>
        public static OperatorSymbol inverse(OperatorSymbol op)
        {
            switch (op)
            {
                case OperatorSymbol.LT: return OperatorSymbol.GT;
                case OperatorSymbol.GT: return OperatorSymbol.LT;
                case OperatorSymbol.LE: return OperatorSymbol.GE;
                case OperatorSymbol.GE: return OperatorSymbol.LE;
                case OperatorSymbol.FLT: return OperatorSymbol.FGT;
                case OperatorSymbol.FGT: return OperatorSymbol.FLT;
                case OperatorSymbol.FLE: return OperatorSymbol.FGE;
                case OperatorSymbol.FGE: return OperatorSymbol.FLE;
                case OperatorSymbol.PRECEDES: return OperatorSymbol.FOLLOWS;
                case OperatorSymbol.FOLLOWS: return OperatorSymbol.PRECEDES;
                default: return op;
            }
        }
    }
}
