/*
 * Gives union, intersect and except expressions their streaming behaviour. It can rewrite the
 * expression as a pattern, works out its posture and sweep from those of its operands, and builds
 * the feeds that compute the result during a streamed pass. When both operands are consuming, each
 * operand is inverted once and the result is cached. VennTwoWayFeed then registers one watch per
 * operand, and both watches feed a single combiner through LabellingFeeds that mark each event 0
 * (left) or 1 (right). The combiner merges the two document-ordered streams with buffers and
 * flushes what is left on close. When only one operand consumes, makeItemFeed picks a feed that
 * streams one operand and evaluates the other directly.
 */
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Hej.tree.iter;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class VennExpressionAdjunct : TransmissionAdjunct
    {
        /// <summary>
        /// Cached inversion of the left operand, built only when both operands are consuming. It is
        /// set together with rhsInversion, so checking this field alone for null is enough.
        /// Whichever of getWatchMaker or makeItemFeed runs first fixes the forGrouping value used
        /// to build the pair.
        /// </summary>
        private Inversion lhsInversion;
        private Inversion rhsInversion;

        /// <summary>
        /// Combines the operand patterns with the same operator. A null result means the expression
        /// has no streaming pattern, and this happens as soon as either operand cannot produce one.
        /// </summary>
        public override Pattern toStreamingPattern(Configuration config)
        {
            VennExpression ven = (VennExpression)getExpression();
            Expression e0 = ven.getLhsExpression();
            Expression e1 = ven.getRhsExpression();
            OperatorSymbol op = ven.getOperator();

            Pattern p0 = makeStreamingPattern(e0, config);
            if (p0 == null)
            {
                return null;
            }
            Pattern p1 = makeStreamingPattern(e1, config);
            if (p1 == null)
            {
                return null;
            }
            // Any operator other than UNION and EXCEPT falls through to an intersect pattern.
            if (op == OperatorSymbol.UNION)
            {
                return new UnionPattern(p0, p1);
            }
            else if (op == OperatorSymbol.EXCEPT)
            {
                return new ExceptPattern(p0, p1);
            }
            else
            {
                return new IntersectPattern(p0, p1);
            }
        }

        private static Pattern makeStreamingPattern(Expression e, Configuration config)
        {
            // A grounded operand gives no pattern. Its posture is tested only when it is already
            // known; otherwise the operand goes straight to the pattern conversion.
            if (Streamability.getPostureAndSweepIfKnown(e) != null && Streamability.getPosture(e) == Posture.GROUNDED)
            {
                return null;
            }
            else
            {
                return Streamability.toStreamingPattern(e, config);
            }
        }

        /// <summary>
        /// Both operands are assessed before any test, so reasons can collect explanations from
        /// each side. Examples: grounded-motionless with striding gives the striding operand's
        /// result; climbing with climbing stays climbing; striding with crawling becomes crawling.
        /// In each of these cases the wider of the two sweeps is used. Climbing with striding is a
        /// mixed posture and gives roaming and free-ranging.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            VennExpression exp = (VennExpression)getExpression();
            PostureAndSweep ps0 = Streamability.getStreamability(exp.getLhsExpression(), contextInfo, reasons);
            PostureAndSweep ps1 = Streamability.getStreamability(exp.getRhsExpression(), contextInfo, reasons);
            Posture p0 = ps0.getPosture();
            Posture p1 = ps1.getPosture();
            // This test comes first, so a free-ranging operand wins even when the other operand is
            // grounded and motionless.
            if (ps0.getSweep() == Sweep.FREE_RANGING || ps1.getSweep() == Sweep.FREE_RANGING)
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // An operand that is grounded and motionless adds nothing to the streamed pass, so the
            // other operand's posture and sweep become the result unchanged.
            if (ps0.Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS))
            {
                return ps1;
            }
            if (ps1.Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS))
            {
                return ps0;
            }
            if (p0.Equals(Posture.CLIMBING) && p1.Equals(Posture.CLIMBING))
            {
                return new PostureAndSweep(p0, Streamability.wider(ps0.getSweep(), ps1.getSweep()));
            }
            if ((p0 == Posture.STRIDING || p0 == Posture.CRAWLING) &&
                    (p1 == Posture.STRIDING || p1 == Posture.CRAWLING))
            {
                return new PostureAndSweep(Posture.CRAWLING, Streamability.wider(ps0.getSweep(), ps1.getSweep()));
            }
            // Callers that do not want explanations pass null, so the message is only built when a
            // list exists.
            if (reasons != null)
            {
                reasons.Add("Operands of " + exp.getOperator().ToString() +
                        " expression on line " + exp.getLocation().getLineNumber() +
                        " have mixed posture (" + p0.ToString() + " | " + p1.ToString() + ")");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        /// <summary>
        /// Only when both operands consume does this supply its own watch maker; every other case
        /// is left to the base class.
        /// </summary>
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            VennExpression exp = (VennExpression)getExpression();
            Sweep lhsSweep = Streamability.getSweep(exp.getLhsExpression());
            Sweep rhsSweep = Streamability.getSweep(exp.getRhsExpression());

            if (lhsSweep == Sweep.CONSUMING && rhsSweep == Sweep.CONSUMING)
            {
                if (lhsInversion == null)
                {
                    lhsInversion = Inversion.invertExpression(exp.getLhsExpression(), forGrouping);
                    rhsInversion = Inversion.invertExpression(exp.getRhsExpression(), forGrouping);
                }
                // Each call of the lambda builds a new Trigger and a new VennTwoWayFeed. The
                // feed's open then registers the two operand watches.
                return new WatchMaker((watchManager, @out, context) =>
                    new Trigger(
                        AnchorPattern.getInstance(),
                        new VennTwoWayFeed(exp, this, @out, context, watchManager),
                        context
                    ));
            }
            return base.getWatchMaker(forGrouping);
        }

        /**
     * Make an iterator over a linked list of nodes.
     *
     * @return the constructed iterator.
     */

        private static SequenceIterator linkedListIterator(LinkedList<NodeInfo> nodes)
        {
            // Used by the combiners' close methods to turn the nodes still buffered into
            // iterators, which the set iterators then merge in document order.
            return LinkedListUtils.GetSequenceIterator<NodeInfo>(nodes);
        }

        /// <summary>
        /// Both operands consuming gives the two-way feed. Otherwise the operator and the left
        /// operand's sweep decide the feed, as the branches below show.
        /// </summary>
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            VennExpression exp = (VennExpression)getExpression();
            Sweep lhsSweep = Streamability.getSweep(exp.getLhsExpression());
            Sweep rhsSweep = Streamability.getSweep(exp.getRhsExpression());
            bool lhsConsuming = lhsSweep == Sweep.CONSUMING;
            bool bothConsuming = lhsConsuming && rhsSweep == Sweep.CONSUMING;
            if (bothConsuming)
            {
                // The same lazy inversion as in getWatchMaker, but always with forGrouping set to
                // false when this method builds it first.
                if (lhsInversion == null)
                {
                    lhsInversion = Inversion.invertExpression(exp.getLhsExpression(), false);
                    rhsInversion = Inversion.invertExpression(exp.getRhsExpression(), false);
                }
                return new VennTwoWayFeed(exp, this, @out, context, watchManager);
            }
            else
            {
                OperatorSymbol op = exp.getOperator();
                if (op == OperatorSymbol.UNION)
                {
                    if (lhsConsuming)
                    {
                        // The left side is consuming, so the right operand is the one evaluated
                        // directly and merged in.
                        return new SemiStreamedUnionFeed(exp, exp.getRhsExpression(), @out, context);
                    }
                    else
                    {
                        // The left side is not consuming, so it is evaluated directly and the
                        // streamed items are taken to come from the right side.
                        return new SemiStreamedUnionFeed(exp, exp.getLhsExpression(), @out, context);
                    }
                }
                else if (op == OperatorSymbol.INTERSECT)
                {
                    // For intersect the same opaque filtering feed is used whichever operand is
                    // consuming.
                    return new FilteringFeed(watchManager, @out, context, FilteringFeed.OpaqueFilter);
                }
                else if (op == OperatorSymbol.EXCEPT)
                {
                    if (lhsConsuming)
                    {
                        return new FilteringFeed(watchManager, @out, context, FilteringFeed.TransparentFilter);
                    }
                    else
                    {
                        // Only the right side consumes here, so the left operand is evaluated
                        // whole when the feed opens.
                        return new FirstOperandOnlyFeed(watchManager, @out, context, exp.getLhsExpression());
                    }

                }
                else
                {
                    // Reached only if the operator is none of union, intersect or except.
                    throw new UnsupportedOperationException();
                }
            }
        }

        /**
         * Feed that sets the label of the combining feed (0 for the left operand, 1 for the right operand)
         * before passing each event on to it.
         */

        private class LabellingFeed : NoCloseFeed
        {
            /// <summary>
            /// The label this feed stamps on the shared combiner before every event it forwards.
            /// </summary>
            private readonly int label;

            public LabellingFeed(CombiningFeed resultFeed, XPathContext context, int label)
                : base(resultFeed, context)
            {
                this.label = label;
            }

            /// <summary>
            /// Both LabellingFeeds wrap one combiner, and events from the two watches can
            /// interleave. The label is therefore reset before each call, and the combiner reads
            /// currentLabel while that call runs.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                ((CombiningFeed)getResultFeed()).setLabel(label);
                return base.startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                ((CombiningFeed)getResultFeed()).setLabel(label);
                base.endSelectedParentNode(locationId);
            }

            public override void append(Item item)
            {
                ((CombiningFeed)getResultFeed()).setLabel(label);
                // Items go straight to the combiner's append, which picks its buffer by the label
                // set just above.
                getResultFeed().append(item);
            }
        }

        /**
         * Subclass of ItemFeed to be used with all three types of Venn expression, where both operands
         * are consuming.
         */

        private class VennTwoWayFeed : ItemFeed
        {
            /// <summary>
            /// Gives open access to the cached inversions of the two operands.
            /// </summary>
            private VennExpressionAdjunct streamer;
            private WatchManager watchManager;
            /// <summary>
            /// Created in open according to the operator; close delegates to it.
            /// </summary>
            CombiningFeed combiner;

            internal VennTwoWayFeed(VennExpression exp, VennExpressionAdjunct streamer, ItemFeed result, XPathContext context, WatchManager watchManager)
                : base(exp, result, context)
            {
                this.streamer = streamer;
                this.watchManager = watchManager;
            }

            /// <summary>
            /// The inversions must already exist, because they are built by getWatchMaker or
            /// makeItemFeed before this feed is opened. Both watches share the same combiner and
            /// differ only by label 0 or 1.
            /// </summary>
            public override void open(Terminator terminator)
            {
                base.open(terminator);

                VennExpression exp = (VennExpression)getExpression();
                switch (exp.getOperator())
                {
                    case OperatorSymbol.UNION:
                        combiner = new CombiningUnionFeed(exp, getResultFeed(), getContext());
                        break;
                    case OperatorSymbol.INTERSECT:
                        combiner = new CombiningIntersectFeed(exp, getResultFeed(), getContext());
                        break;
                    case OperatorSymbol.EXCEPT:
                        combiner = new CombiningExceptFeed(exp, getResultFeed(), getContext(), watchManager);
                        break;
                    default:
                        combiner = null;
                        break;
                }
                watchManager.addWatch(streamer.lhsInversion.getWatch(watchManager,
                    new LabellingFeed(combiner, getContext(), 0), getContext()), true);
                watchManager.addWatch(streamer.rhsInversion.getWatch(watchManager,
                    new LabellingFeed(combiner, getContext(), 1), getContext()), true);
            }

            /// <summary>
            /// Events reaching this feed directly are ignored. All output comes through the operand
            /// watches and the combiner, so returning null means no receiver takes the node's
            /// content.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
            }

            public override void append(Item item)
            {
            }

            /// <summary>
            /// Closing goes to the combiner, whose close writes out the nodes still held in its
            /// buffers before closing.
            /// </summary>
            public override void close()
            {
                combiner.close();
            }
        }

        /**
         * Subclass of ItemFeed used by a LabellingFeed to handle the infrastructure of combining two streams, one
         * of which (left or right) is distinguished by a label.
         */

        private abstract class CombiningFeed : ItemFeed
        {
            /// <summary>
            /// Holds 0 or 1 as last set by a LabellingFeed. Subclasses read it to tell which
            /// operand the current event came from.
            /// </summary>
            protected internal int currentLabel = 0;

            public CombiningFeed(Expression exp, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
            }

            internal void setLabel(int label)
            {
                currentLabel = label;
            }
        }

        /**
         * Subclass of ItemFeed used when the operator is a union. To avoid duplicates
         * being written to the output, we detect a new anchor node and check whether it is the same as the
         * previous anchor.
         */

        private class CombiningUnionFeed : CombiningFeed
        {
            /// <summary>
            /// previousNode is the last parent node passed on. The stack records, for each start,
            /// whether it was suppressed, so the matching end can be suppressed too. The two
            /// buffers hold appended nodes from each side that have not yet been written.
            /// </summary>
            NodeInfo previousNode = null;
            Stack<Boolean> duplicates = new Stack<Boolean>();
            LinkedList<NodeInfo> lhsBuffer = new LinkedList<NodeInfo>();
            LinkedList<NodeInfo> rhsBuffer = new LinkedList<NodeInfo>();

            internal CombiningUnionFeed(VennExpression exp, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                // When both operands select the same parent node, its start arrives twice in a
                // row. Only the first is forwarded. The check compares only against the most
                // recently forwarded node.
                bool duplicate = previousNode != null && ((FleetingNode)node).isSameNodeInfo(previousNode);
                Receiver receiver = null;
                if (!duplicate)
                {
                    receiver = getResultFeed().startSelectedParentNode(node, locationId);
                    previousNode = node;
                }
                // A flag is pushed for every start, whether suppressed or not, so pops in
                // endSelectedParentNode pair one-to-one with starts.
                duplicates.Push(duplicate);
                return receiver;
            }

            public override void endSelectedParentNode(Location locationId)
            {
                bool dup = duplicates.Pop();
                if (!dup)
                {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }

            /// <summary>
            /// Merges the two ordered streams. Example: rhsBuffer holds n3 and n7, and the left
            /// side appends n5. n3 comes earlier and is written, n7 comes later and stops the loop,
            /// and n5 is buffered on the left. If the right side then appends n5, the equal left
            /// copy is dropped and only the right copy stays buffered. That removes the duplicate.
            /// </summary>
            public override void append(Item item)
            {
                LinkedList<NodeInfo> buffer = currentLabel == 0 ? lhsBuffer : rhsBuffer;
                LinkedList<NodeInfo> other = currentLabel == 0 ? rhsBuffer : lhsBuffer;
                while (other.Count != 0)
                {
                    int c = other.First.Value.compareOrder((NodeInfo)item);
                    if (c < 0)
                    {
                        getResultFeed().append(LinkedListUtils.PollFirst(other));
                    }
                    else if (c == 0)
                    {
                        LinkedListUtils.PollFirst(other);
                    }
                    else
                    {
                        break;
                    }
                }
                buffer.AddLast((NodeInfo)item);
            }

            /// <summary>
            /// Nodes still buffered on both sides are merged in document order by the union
            /// iterator and written before the feed closes.
            /// </summary>
            public override void close()
            {
                processItems(new UnionEnumeration(linkedListIterator(lhsBuffer), linkedListIterator(rhsBuffer),
                        LocalOrderComparer.getInstance()), getResultFeed());
                base.close();
            }
        }
        /**
         * Subclass of ItemFeed used when the operator is an intersection.
         */

        private class CombiningIntersectFeed : CombiningFeed
        {
            NodeInfo previousNode = null;
            Stack<Boolean> duplicates = new Stack<Boolean>();
            LinkedList<NodeInfo> lhsBuffer = new LinkedList<NodeInfo>();
            LinkedList<NodeInfo> rhsBuffer = new LinkedList<NodeInfo>();

            internal CombiningIntersectFeed(VennExpression exp, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
            }

            /// <summary>
            /// Unlike the union feed, a parent node is forwarded only when its start repeats the
            /// previous start, meaning both operands selected it. previousNode is updated on every
            /// start, not only on forwarded ones.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                bool duplicate = previousNode != null && ((FleetingNode)node).isSameNodeInfo(previousNode);
                previousNode = node;
                duplicates.Push(duplicate);
                if (duplicate)
                {
                    return getResultFeed().startSelectedParentNode(node, locationId);
                }
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
                bool dup = duplicates.Pop();
                if (dup)
                {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }

            /// <summary>
            /// Nodes in the other buffer that come before the new item cannot match any later item
            /// from this side, so they are discarded. An equal node means both sides have the item,
            /// so it is written. Example: lhsBuffer holds n2 and n5, and the right side appends n5.
            /// n2 is dropped, n5 is written and removed, and n5 is still buffered on the right.
            /// </summary>
            public override void append(Item item)
            {
                LinkedList<NodeInfo> buffer = currentLabel == 0 ? lhsBuffer : rhsBuffer;
                LinkedList<NodeInfo> other = currentLabel == 0 ? rhsBuffer : lhsBuffer;
                while (other.Count != 0)
                {
                    int c = other.First.Value.compareOrder((NodeInfo)item);
                    if (c < 0)
                    {
                        LinkedListUtils.PollFirst(other);
                    }
                    else if (c == 0)
                    {
                        getResultFeed().append(item);
                        LinkedListUtils.PollFirst(other);
                    }
                    else
                    {
                        break;
                    }
                }
                buffer.AddLast((NodeInfo)item);
            }

            /// <summary>
            /// Nodes still buffered are intersected in document order and written before closing.
            /// </summary>
            public override void close()
            {
                processItems(new IntersectionIterator(linkedListIterator(lhsBuffer), linkedListIterator(rhsBuffer),
                        LocalOrderComparer.getInstance()), getResultFeed());
                base.close();
            }
        }

        /**
     * Subclass of ItemFeed used when the operator is "except".
     */

        private class CombiningExceptFeed : CombiningFeed
        {
            /// <summary>
            /// lhsBuffer holds left nodes not yet known to be kept or excluded. rhsBuffer holds
            /// right nodes to test later left nodes against. latestRhsNode is the last parent node
            /// started on the right. emitted records whether a left parent start was forwarded, so
            /// that its end is forwarded too.
            /// </summary>
            LinkedList<NodeInfo> lhsBuffer = new LinkedList<NodeInfo>();
            LinkedList<NodeInfo> rhsBuffer = new LinkedList<NodeInfo>();
            public NodeInfo latestRhsNode = null;
            public bool emitted = false;
            public readonly WatchManager watchManager;

            internal CombiningExceptFeed(VennExpression exp, ItemFeed result, XPathContext context, WatchManager watchManager)
                : base(exp, result, context)
            {
                this.watchManager = watchManager;
            }

            /// <summary>
            /// A left parent node gets a one-off watch anchored on it, and a right parent node is
            /// only remembered. Neither passes content on directly, so null is returned.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location location)
            {
                if (currentLabel == 0)
                {
                    Watch watch = new AbstractWatchAnonymousInnerClass(this, node);
                    watchManager.addWatch(watch, true);
                }
                else
                {
                    latestRhsNode = node;
                }

                return null;
            }

            /// <summary>
            /// A watch that matches every node and kind. On its first start call it removes itself,
            /// so it fires once. It forwards the node unless that node is the one last started on
            /// the right side.
            /// </summary>
            private class AbstractWatchAnonymousInnerClass : AbstractWatch
            {
                private readonly CombiningExceptFeed outerInstance;

                private FleetingParentNode node;

                public AbstractWatchAnonymousInnerClass(CombiningExceptFeed outerInstance, FleetingParentNode node)
                {
                    this.outerInstance = outerInstance;
                    this.node = node;
                }

                public override bool matchesNode(FleetingNode node, XPathContext context)
                {
                    return true;
                }

                public override bool matchesNodesOfKind(UType kind)
                {
                    return true;
                }

                public override void setAnchorNode(FleetingParentNode anchor)
                {
                }

                public override FleetingParentNode getAnchorNode()
                {
                    return node;
                }

                public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
                {
                    outerInstance.emitted = false;
                    outerInstance.watchManager.removeWatch(this);
                    // This is a reference comparison on the node objects, not the node-identity
                    // check the other combiners use.
                    if (!ReferenceEquals(node, outerInstance.latestRhsNode))
                    {
                        outerInstance.emitted = true;
                        return outerInstance.getResultFeed().startSelectedParentNode(node, locationId);
                    }
                    else
                    {
                        return null;
                    }
                }

                public override void endSelectedParentNode(Location locationId)
                {
                }
            }

            public override void endSelectedParentNode(Location locationId)
            {
                // Only a left-side end whose start was forwarded is passed on. The flag is then
                // cleared for the next node.
                if (currentLabel == 0 && emitted)
                {
                    getResultFeed().endSelectedParentNode(locationId);
                    emitted = false;
                }
            }

            /// <summary>
            /// A left item drops right nodes that come before it. If an equal right node is found,
            /// the item is excluded and not buffered, and that right node stays. A right item
            /// writes out every buffered left node that comes before it, since later right items
            /// come later in document order and cannot exclude them. Example: lhsBuffer holds n2
            /// and n6, and the right side appends n6. n2 is written, n6 is dropped, and n6 is
            /// buffered on the right.
            /// </summary>
            public override void append(Item item)
            {
                if (currentLabel == 0)
                {
                    bool open = false;
                    while (rhsBuffer.Count != 0)
                    {
                        int c = rhsBuffer.First.Value.compareOrder((NodeInfo)item);
                        if (c < 0)
                        {
                            LinkedListUtils.PollFirst(rhsBuffer);
                        }
                        else if (c == 0)
                        {
                            open = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (!open)
                    {
                        lhsBuffer.AddLast((NodeInfo)item);
                    }
                }
                else
                {
                    while (lhsBuffer.Count != 0)
                    {
                        int c = lhsBuffer.First.Value.compareOrder((NodeInfo)item);
                        if (c < 0)
                        {
                            getResultFeed().append(LinkedListUtils.PollFirst(lhsBuffer));
                        }
                        else if (c == 0)
                        {
                            LinkedListUtils.PollFirst(lhsBuffer);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    rhsBuffer.AddLast((NodeInfo)item);
                }
            }

            /// <summary>
            /// Left nodes still buffered, minus those also in the right buffer, are written in
            /// document order before closing.
            /// </summary>
            public override void close()
            {
                processItems(new DifferenceIterator(linkedListIterator(lhsBuffer), linkedListIterator(rhsBuffer),
                        LocalOrderComparer.getInstance()), getResultFeed());
                base.close();
            }
        }

        /**
     * Subclass of ItemFeed used when the expression is "A except B" and we know that B consumes, so A can
     * simply be streamed through.
     */

        private class FirstOperandOnlyFeed : FilteringFeed
        {
            /// <summary>
            /// The left operand, which this feed evaluates directly instead of reading from the
            /// stream.
            /// </summary>
            internal Expression lhs;

            public FirstOperandOnlyFeed(WatchManager watchManager, ItemFeed @out, XPathContext context, Expression lhs)
                : base(watchManager, @out, context, FilteringFeed.OpaqueFilter)
            {
                this.lhs = lhs;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                // The whole left operand is evaluated with this feed's context and written when
                // the feed opens, before any streamed event arrives.
                processItems(lhs.iterate(getContext()), getNextOutputter());
            }
        }

        /**
         * Subclass of ItemFeed used for a union where one of the operands is consuming and the other is not.
         * The items of the non-consuming operand are written either before the first streamed item or at the end,
         * according to document order.
         */

        private class SemiStreamedUnionFeed : ItemFeed
        {
            /// <summary>
            /// The grounded operand and its iterator. The iterator is created in open and may later
            /// be replaced by one that puts back a node already read.
            /// </summary>
            internal Expression nonConsumingOperand;
            internal SequenceIterator nonConsumingIterator;
            /// <summary>
            /// atStart stays true until the first streamed item or node arrives. The other flag
            /// decides whether close writes the grounded operand's remaining items.
            /// </summary>
            internal bool atStart = true;
            internal bool emitNonConsumingOperandAtEnd = true;

            public SemiStreamedUnionFeed(Expression exp, Expression nonConsumingOperand, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
                this.nonConsumingOperand = nonConsumingOperand;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                nonConsumingIterator = nonConsumingOperand.iterate(getContext());
            }

            /// <summary>
            /// If nothing was streamed, atStart is still true and the flag is still true, so the
            /// whole grounded operand is written here.
            /// </summary>
            public override void close()
            {
                if (emitNonConsumingOperandAtEnd)
                {
                    processItems(nonConsumingIterator, getNextOutputter());
                }
                getNextOutputter().close();
            }

            /// <summary>
            /// On the first streamed item, the first grounded node is read and compared in global
            /// order. Example: grounded n4 and n9 with a first streamed n2 puts n4 back and leaves
            /// the whole operand for close. A first streamed n7 writes n4 and n9 now, then n7. An
            /// empty operand writes nothing at the end.
            /// </summary>
            public override void append(Item item)
            {
                if (atStart)
                {
                    NodeInfo nonConsumingOperandNode = (NodeInfo)nonConsumingIterator.next();
                    if (nonConsumingOperandNode != null)
                    {
                        if (GlobalOrderComparer.getInstance().compare((NodeInfo)item, nonConsumingOperandNode) < 0)
                        {
                            nonConsumingIterator = new PrependIterator(nonConsumingOperandNode, nonConsumingIterator);
                            emitNonConsumingOperandAtEnd = true;
                        }
                        else
                        {
                            getNextOutputter().append(nonConsumingOperandNode);
                            processItems(nonConsumingIterator, getNextOutputter());
                            emitNonConsumingOperandAtEnd = false;
                        }
                    }
                    else
                    {
                        emitNonConsumingOperandAtEnd = false;
                    }
                }
                atStart = false;
                getNextOutputter().append(item);
            }

            /// <summary>
            /// The same first-event decision as in append, made when the first streamed event is a
            /// parent node. After that, the start is forwarded unchanged.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                if (atStart)
                {
                    NodeInfo nonConsumingOperandNode = (NodeInfo)nonConsumingIterator.next();
                    if (nonConsumingOperandNode != null)
                    {
                        if (GlobalOrderComparer.getInstance().compare(node, nonConsumingOperandNode) < 0)
                        {
                            nonConsumingIterator = new PrependIterator(nonConsumingOperandNode, nonConsumingIterator);
                            emitNonConsumingOperandAtEnd = true;
                        }
                        else
                        {
                            getNextOutputter().append(nonConsumingOperandNode);
                            processItems(nonConsumingIterator, getNextOutputter());
                            emitNonConsumingOperandAtEnd = false;
                        }
                    }
                    else
                    {
                        emitNonConsumingOperandAtEnd = false;
                    }
                }
                atStart = false;
                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                // Ends are forwarded unchanged, matching the starts forwarded above.
                getResultFeed().endSelectedParentNode(locationId);
            }
        }
    }
}
