using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr.accum;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Ejava.Extensions;

namespace Saxon.Eej.ee.stream
{
    /**
     * The enterprise edition runtime registry for accumulators, holding the data structures used for
     * running streamable accumulators.
     */
    public class AccumulatorRegistryEE : AccumulatorRegistry
    {
        /// <summary>
        /// An empty set registers nothing. Otherwise one combined watch holds one AccumulatorWatch
        /// for each accumulator.
        /// </summary>
        public static void registerSelectedAccumulators(WatchManager watchManager, ISet<Accumulator> accumulators) {
            if (accumulators.Count != 0) {
                IDictionary<Accumulator, AccumulatorWatch> watches = new Dictionary<Accumulator, AccumulatorWatch>();
                foreach (Accumulator a in accumulators) {
                    AccumulatorWatch watch = new AccumulatorWatch(a);
                    watch.setPipelineConfiguration(watchManager.getPipelineConfiguration());
                    watch.setWatchManager(watchManager);
                    watches.Put(a, watch);
                }
                MultiAccumulatorWatch multiWatch = new MultiAccumulatorWatch(watches);
                watchManager.watchAccumulators(multiWatch);
            }

        }
        
        /**
         * Get the value of an accumulator during streaming, at the position corresponding to the
         * supplied node, which must be a fleeting node.
         * @param node the context node. This must be a fleeting node. The value returned will be
         *             the value of the accumulator immediately before/after the supplied node,
         *             depending on the phase parameter.
         * @param accumulator the accumulator of interest
         * @param phase identifies whether the value immediately before or immediately after the
         *              node is required
         * @return the value of the accumulator before this node, in the case of phase=BEFORE,
         * or after this node, in the case of phase=AFTER
         * @throws Saxon.Hej.trans.XPathException if the node is fleeting and the accumulator is
         * not declared streamable.
         */

        /*@Nullable*/
        public override Sequence getStreamingAccumulatorValue(NodeInfo node, Accumulator accumulator, AccumulatorFn.Phase phase)  {
            // A null result tells the caller to use the non-streaming implementation for a node
            // that is not fleeting.
            if (node is FleetingNode) {
                if (!accumulator.isDeclaredStreamable()) {
                    throw new XPathException(
                            "Cannot get accumulator value for a streamed node unless the accumulator is declared streamable", "XTDE3362");
                }
                // The root of a fleeting node is assumed to be a FleetingDocumentNode.
                MultiAccumulatorWatch multi = ((FleetingDocumentNode) node.getRoot()).getMultiAccumulatorWatch();
                AccumulatorWatch watch = null;
                if (multi != null) {
                    IDictionary<Accumulator, AccumulatorWatch> watchMap = multi.getAccumulatorMap();
                    watch = watchMap == null ? null : watchMap.Get(accumulator);
                }
                // The accumulator may be declared streamable yet still be absent from the watches
                // for this document. That case also raises XTDE3362.
                if (watch == null) {
                    throw new XPathException(
                            "The accumulator " + accumulator.getAccumulatorName().getDisplayName() +
                                    " is not in use for the current streamed document (check @use-accumulators)", "XTDE3362");
                }

                if (phase == AccumulatorFn.Phase.BEFORE) {
                    // Asking for a phase while that same phase is being computed would be a
                    // circular dependency, so it raises XTDE3400.
                    if (watch.isBeingComputed(AccumulatorFn.Phase.BEFORE)) {
                        throw new XPathException("Evaluation of accumulator " +
                            accumulator.getAccumulatorName().getDisplayName() +
                            " requires access to its own value", "XTDE3400");
                    }
                    return watch.getPreDescentValue((FleetingNode) node);
                } else {
                    if (watch.isBeingComputed(AccumulatorFn.Phase.AFTER)) {
                        throw new XPathException("Evaluation of accumulator " +
                            accumulator.getAccumulatorName().getDisplayName() +
                            " requires access to its own value", "XTDE3400");
                    }
                    return watch.getPostDescentValue((FleetingNode) node);
                }
            } else {
                // fall back to non-streaming implementation
                return null;
            }
        }
    }
}
