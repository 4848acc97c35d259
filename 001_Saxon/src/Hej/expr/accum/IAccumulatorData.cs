namespace Saxon.Hej.expr.accum
{
    using Saxon.Hej.om;

    /// <summary>The values of one accumulator for the nodes of one document.</summary>
    public interface IAccumulatorData
    {
        Accumulator getAccumulator();

        /// <summary>The value before the node's children are visited, or after if postDescent.</summary>
        Sequence getValue(NodeInfo node, bool postDescent);
    }
}
