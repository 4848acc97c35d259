namespace Saxon.Hej.expr.accum
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// The accumulator values of one transformation: for each tree and accumulator, the values
    /// computed so far, and which accumulators apply to which trees.
    /// </summary>
    public class AccumulatorManager
    {
        private readonly Dictionary<TreeInfo, Dictionary<Accumulator, IAccumulatorData>> data =
            new Dictionary<TreeInfo, Dictionary<Accumulator, IAccumulatorData>>();
        private readonly Dictionary<TreeInfo, ISet<Accumulator>> applicable = new Dictionary<TreeInfo, ISet<Accumulator>>();

        /// <summary>Say which accumulators apply to a tree (its use-accumulators); by default all do.</summary>
        public void setApplicableAccumulators(TreeInfo tree, ISet<Accumulator> accumulators)
        {
            applicable[tree] = accumulators;
        }

        public bool isApplicable(TreeInfo tree, Accumulator accumulator)
        {
            return accumulator.isUniversallyApplicable() || !applicable.TryGetValue(tree, out ISet<Accumulator> set) || set.Contains(accumulator);
        }

        /// <summary>The values of the accumulator for the tree, computing them if need be.</summary>
        public IAccumulatorData getAccumulatorData(TreeInfo tree, Accumulator accumulator, XPathContext context)
        {
            if (!isApplicable(tree, accumulator))
            {
                throw new XPathException("Accumulator " + accumulator.getAccumulatorName().getDisplayName()
                    + " is not applicable to the current document", "XTDE3362");
            }
            if (!data.TryGetValue(tree, out Dictionary<Accumulator, IAccumulatorData> map))
            {
                data[tree] = map = new Dictionary<Accumulator, IAccumulatorData>();
            }
            if (!map.TryGetValue(accumulator, out IAccumulatorData d))
            {
                AccumulatorData computed = new AccumulatorData(accumulator);
                computed.buildIndex(tree.getRootNode(), context);
                map[accumulator] = d = computed;
            }
            return d;
        }

        /// <summary>Register values already known for a tree (for example, copied along with the nodes).</summary>
        public void addAccumulatorData(TreeInfo tree, Accumulator accumulator, IAccumulatorData accData)
        {
            if (!data.TryGetValue(tree, out Dictionary<Accumulator, IAccumulatorData> map))
            {
                data[tree] = map = new Dictionary<Accumulator, IAccumulatorData>();
            }
            map[accumulator] = accData;
        }
    }
}
