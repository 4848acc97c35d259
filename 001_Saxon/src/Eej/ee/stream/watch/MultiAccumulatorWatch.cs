using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// A watch that combines several AccumulatorWatch instances (one for each accumulator). It can be used
    /// when the optimizer identifies a common streamable path across multiple accumulators, which is registered
    /// as a single Watch, for processing efficiency.
    /// </summary>

    public class MultiAccumulatorWatch : PatternWatch
    {

        /*@NotNull*/
        private readonly IDictionary<Accumulator, AccumulatorWatch> accumulatorMap;
        /// <summary>
        /// One stack is shared by every contained watch, and only this class pushes to and pops
        /// from it. Each push in startSelectedParentNode is matched by a pop in
        /// endSelectedParentNode.
        /// </summary>
        private readonly Stack<FleetingNode> nodeStack = new Stack<FleetingNode>();

        /// <summary>
        /// Create a new MultiAccumulatorWatch
        /// </summary>
        /// <param name="accumulatorMap">Defines a map from the accumulator to the individual watch for processing
        /// that accumulator</param>

        public MultiAccumulatorWatch(IDictionary<Accumulator, AccumulatorWatch> accumulatorMap)
        {
            this.accumulatorMap = accumulatorMap;
            // Matches every kind of node, so the combined watch sees every event. Each contained
            // watch then does its own filtering.
            setSelection(new ItemTypePattern(AnyXNodeType.getInstance()));
        }

        public IDictionary<Accumulator, AccumulatorWatch> getAccumulatorMap()
        {
            return accumulatorMap;
        }

        //@Override
        public override void open(Terminator terminator)
        {
            foreach (AccumulatorWatch watch in accumulatorMap.Values)
            {
                watch.open(terminator);
                // The contained watches receive this shared stack instead of keeping their own.
                watch.setNodeStack(nodeStack);
            }
        }

        public void setWatchManager(/*@Nullable*/ WatchManager watchManager)
        {
            //If the combination is created dynamically the individual watches will not be set up for
            //counting, so no watch manager is registered on construction, and no action is taken
            //if this method is called subsequently
        }

        //@Override
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // The node is pushed before the contained watches are notified, so they see it on top
            // of the stack.
            nodeStack.Push((FleetingNode)node);
            foreach (AccumulatorWatch watch in accumulatorMap.Values)
            {
                watch.startSelectedParentNode(node, locationId);
            }
            return null;
        }

        //@Override
        public override void processItem(Item item)
        {

            FleetingNode node = (FleetingNode)item;
            // Attributes are skipped entirely and are never passed to the contained watches.
            if (node.getNodeKind() == Type.ATTRIBUTE)
            {
                return;
            }
            foreach (AccumulatorWatch watch in accumulatorMap.Values)
            {
                watch.processItem(node);
            }
        }

        //@Override
        public override void endSelectedParentNode(Location locationId)
        {
            foreach (AccumulatorWatch watch in accumulatorMap.Values)
            {
                watch.endSelectedParentNode(locationId);
            }
            // The node is popped only after every contained watch has handled the end event.
            nodeStack.Pop();
        }

        //@Override
        public override void close()
        {
        }

    }
}
