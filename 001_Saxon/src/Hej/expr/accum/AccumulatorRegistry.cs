namespace Saxon.Hej.expr.accum
{
    using System.Collections.Generic;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;

    /// <summary>The accumulators declared in a package, by name.</summary>
    public class AccumulatorRegistry
    {
        protected readonly Dictionary<StructuredQName, Accumulator> accumulatorsByName = new Dictionary<StructuredQName, Accumulator>();

        public void addAccumulator(Accumulator acc)
        {
            accumulatorsByName[acc.getAccumulatorName()] = acc;
        }

        /// <summary>The accumulator with the given name, or null.</summary>
        public Accumulator getAccumulator(StructuredQName name) => accumulatorsByName.TryGetValue(name, out Accumulator a) ? a : null;

        public IEnumerable<Accumulator> getAllAccumulators() => accumulatorsByName.Values;

        /// <summary>
        /// The value of the accumulator at a node being streamed, or null if the node is not a
        /// streamed node (so the value comes from the tree's accumulator data). No node is streamed here.
        /// </summary>
        public virtual Sequence getStreamingAccumulatorValue(NodeInfo node, Accumulator accumulator, AccumulatorFn.Phase phase) => null;
    }
}
