namespace Saxon.Hej.expr
{
    /// <summary>
    /// How an expression uses the value of one of its operands (the streamability categories):
    /// it only looks at it, navigates from its nodes, consumes their content, or passes it on.
    /// </summary>
    public enum OperandUsage
    {
        ABSORPTION,
        INSPECTION,
        TRANSMISSION,
        NAVIGATION
    }
}
