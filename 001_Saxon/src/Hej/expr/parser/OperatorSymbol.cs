namespace Saxon.Hej.expr.parser
{
    /// <summary>
    /// The binary operators of the expression language. EQUALS..GE are the general comparisons
    /// (=, !=, &lt;, &gt;, &lt;=, &gt;=) and FEQ..FGE the value comparisons (eq, ne, lt, gt, le, ge).
    /// </summary>
    public enum OperatorSymbol
    {
        OR,
        AND,
        EQUALS,
        NE,
        LT,
        GT,
        LE,
        GE,
        FEQ,
        FNE,
        FLT,
        FGT,
        FLE,
        FGE,
        IS,
        PRECEDES,
        FOLLOWS,
        CONCAT,
        TO,
        PLUS,
        MINUS,
        MULT,
        DIV,
        IDIV,
        MOD,
        UNION,
        INTERSECT,
        EXCEPT,
        OTHERWISE
    }
}
