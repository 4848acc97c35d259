using static Saxon.Hej.expr.accum.Accumulator;
using static Saxon.Hej.functions.AccumulatorFn;

namespace Saxon.Eej.ee.stream.watch
{
    using System.Collections.Generic;
    using om;
    using Saxon.Eej.ee.stream.feed;
    using Saxon.Hej;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.@event;
    using Saxon.Hej.pattern;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using BuiltInRuleSet = Saxon.Hej.trans.rules.BuiltInRuleSet;

    /// <summary>
    /// A watch used to compute accumulator values. One instance of this object is used for
    /// each document that is being processed in streaming mode.
    /// </summary>
	public class AccumulatorWatch : PatternWatch
    {
        /// <summary>
        /// Both rule modes are fixed at construction, so an instance serves one accumulator for the
        /// whole document.
        /// </summary>
        readonly Accumulator accumulator;
        /// <summary>
        /// Slot N holds the pre-descent value for the node whose children sit at depth N+1, so
        /// getPreDescentValue reads it back by the node's own depth.
        /// </summary>
        private readonly IndexedStack<Sequence> preDescentStack = new IndexedStack<Sequence>(); // stack of accumulator values at pre-descent, one for each node in the document tree
        /// <summary>
        /// Pushed when a capturing post-descent rule matches an element's start and popped by
        /// applyRule at that element's end, so pushes and pops pair up in document order.
        /// </summary>
        private readonly Stack<ComplexContentOutputter> captureStack = new Stack<ComplexContentOutputter>(); // stack of pending always-capturing contexts
        private readonly SimpleMode preDescentMode;  // Template rules to be executed pre-descent
        private readonly SimpleMode postDescentMode; // Template rules to be executed post-descent
        private Sequence currentValue;               // The accumulator value for the last predescent item to be processed
        private FleetingNode lastPredescentNode;     // The last element node that was visited pre-descent, where a rule matched
        private FleetingNode lastPostdescentNode;    // The last element node that was visited post-descent, where a rule matched
        /// <summary>
        /// Accumulator functions check this phase through isBeingComputed, so it must be reset to
        /// UNSPECIFIED after each rule evaluation.
        /// </summary>
        private AccumulatorFn.Phase beingComputed = AccumulatorFn.Phase.UNSPECIFIED;  // what we are computing now (avoids recursion)
        private XPathContextMajor context;
        private WatchManager watchManager;
        private Stack<FleetingNode> nodeStack; // maintained by the controlling feed context

        /// <summary>
        /// Create an Accumulator Watch for a specific Accumulator
        /// </summary>
        /// <param name="accumulator">the Accumulator to be processed</param>
        public AccumulatorWatch(Accumulator accumulator)
        {
            this.accumulator = accumulator;
            this.preDescentMode = accumulator.getPreDescentRules();
            this.postDescentMode = accumulator.getPostDescentRules();
            // Selecting every node kind makes every node in the stream reach this watch;
            // attributes are then dropped in processItem.
            setSelection(new ItemTypePattern(AnyXNodeType.getInstance()));
        }

        public Accumulator getAccumulator()
        {
            return accumulator;
        }

        /// <summary>
        /// Get the dynamic context for computing accumulator functions.
        /// </summary>
        /// <returns>the dynamic context</returns>
        public XPathContext getContext()
        {
            return context;
        }

        /// <summary>
        /// Open the watch: compute the value of the initial expression, then use that value
        /// as the current value when handling the first node.
        /// <p>Since the initial value expression can only refer to globals, it ought not to need
        /// a local stack frame, but we proactively allocate a stack frame using the map provided,
        /// which has already been optimised to eliminate the unused variables; this gives us space
        /// to hold an XPath evaluation stack if the expression needs one.</p>
        /// </summary>
        /// <param name="terminator">used to request early termination</param>
		public override void open(Terminator terminator)
        {
            // A clean context keeps the initial value from seeing the caller's focus, variables or
            // mode.
            context = watchManager.getXPathContext().newCleanContext();
            context.setCurrentComponent(accumulator.getDeclaringComponent());
            SlotManager map = accumulator.getSlotManagerForInitialValueExpression();
            context.setStackFrame(map, SequenceTool.makeSequenceArray(map.getNumberOfVariables()));
            // Later handlers cast the current iterator to ManualIterator, so it must be installed
            // here before any node arrives.
            context.setCurrentIterator(new ManualIterator());
            try
            {
                currentValue = ExpressionTool.eagerEvaluate(accumulator.getInitialValueExpression(), getContext());
            }
            catch (XPathException e)
            {
                // A failure is stored as a value rather than thrown, so the error is raised only
                // if the accumulator value is actually read.
                currentValue = new ObjectValue<XPathException>(e);
            }
        }

        public void setNodeStack(Stack<FleetingNode> stack)
        {
            nodeStack = stack;
        }

        public void setWatchManager(WatchManager watchManager) {
            this.watchManager = watchManager;
        }

        /// <summary>
        /// Start Selected Element: a pre-descent rule with start-tag event has been matched.
        /// </summary>
        /// <param name="node">the matched element</param>
        /// <param name="locationId">location for diagnostics</param>
		public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            int nodeNr = node.getNodeNumber();
            // Node numbers identify nodes, so one node reaching both startSelectedParentNode and
            // processItem is only processed once; otherwise its pre-descent rule would run twice.
            if (lastPredescentNode != null && nodeNr == lastPredescentNode.getNodeNumber())
            {
                return null; // the same node has already been sent to this watch (as startSelectedElement)
            }
            lastPredescentNode = node;
            ManualIterator iter = (ManualIterator)context.getCurrentIterator();
            iter.setContextItem(node);
            iter.incrementPosition();

            Rule rule = preDescentMode.getRule(node, context);
            // With no matching rule, the node inherits the value carried forward from the previous
            // node.
            Sequence value = currentValue;
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.BEFORE;
                value = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                currentValue = value;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " BEFORE " + Navigator.getPath(node) + ": " + Err.depictSequence(value));
                }
            }
            
            if (node.getNodeKind() == Type.ELEMENT)
            {
                // Check whether any of the post-descent rules are always-capturing
                Rule rule1 = postDescentMode.getRule(node, context);
                // A capturing post-descent rule needs a snapshot of the element with its content,
                // so capture must start at the start tag, before the children stream past.
                if (rule1 != null && ((AccumulatorRule)(rule1.getAction())).isCapturing())
                {
                    // create a dummy receiver to capture anything written to the new context
                    ComplexContentOutputter test = new ComplexContentOutputter(new SequenceCollector(getPipelineConfiguration()));
                    // The DecomposingFeed pushes the supplied event receiver in front of the receiver supplied by the controlling feed
                    DecomposingFeed feed = new DecomposingFeed(test, context);
                    Watch watch = SnapshotFeed.getWatch(feed, AnchorPattern.getInstance(), watchManager, context);
                    // The snapshot watch is anchored on this element, so it collects exactly the
                    // subtree the post-descent rule will see.
                    watchManager.addWatch(watch, true);
                    captureStack.Push(test);
                }
            }
            // Here the node stack already includes this parent, so Count - 1 is the parent's own
            // depth; for example, at Count 3 the value goes to slot 2.
            int childDepth = nodeStack.Count;
            setAtDepth(preDescentStack, childDepth - 1, value);

            return null;
        }

        private static bool valueIsException(Sequence value)
        {
            return value is AnyExternalObject && ((AnyExternalObject)value).getWrappedObject() is XPathException;
        }

        private static void detectErrorValue(Sequence value)
        {
            if (valueIsException(value))
            {
                throw (XPathException)((AnyExternalObject)value).getWrappedObject();
            }
        }

        /// <summary>
        /// Once any rule has failed, the stored error value is passed along unchanged, so the first
        /// error is the one reported.
        /// </summary>
        private Sequence applyRule(FleetingNode node, Rule rule)
        {
            if (valueIsException(currentValue))
            {
                // cannot proceed
                return currentValue;
            }
            AccumulatorRule action = (AccumulatorRule)rule.getAction();
            Expression expr = action.getNewValueExpression();
            XPathContextMajor c2 = context.newCleanContext();
            c2.getController();
            NodeInfo nodeInfo = node;
            // For capturing post-descent rules the rule sees the captured copy, not the streamed
            // node, which can no longer be navigated at its end tag.
            if (node.getNodeKind() == Type.ELEMENT && action.isPostDescent() && action.isCapturing())
            {
                // The pop pairs with the push in startSelectedParentNode; this relies on the
                // element's post-descent rule still matching at its end.
                nodeInfo = (NodeInfo) ((SequenceCollector)captureStack.Pop().getReceiver()).getFirstItem();
            }
            ManualIterator iter = new ManualIterator(nodeInfo);
            c2.setCurrentIterator(iter);
            c2.openStackFrame(action.getStackFrameMap());
            // Slot 0 of the rule's stack frame holds the previous accumulator value, the value the
            // new-value expression reads as its running total.
            c2.setLocalVariable(0, currentValue);
            c2.setCurrentComponent(accumulator.getDeclaringComponent());
            c2.setTemporaryOutputState(130);
            try
            {
                return ExpressionTool.eagerEvaluate(expr, c2);
            }
            catch (XPathException e)
            {
                // As in open, an evaluation error becomes a value, which detectErrorValue throws
                // only when the value is read.
                return new ObjectValue<XPathException>(e);
            }
        }

        /// <summary>
        /// Store the rule to be executed on the stack, conditional on the node nesting depth.
        /// If the node nesting depth is not less than the value, the value is pushed onto the
        /// stack. Otherwise, existing contents of the stack are popped and discarded, and the stack
        /// entry at the current node depth is set to the supplied value instead.
        /// </summary>
        /// <param name="stack">the stack</param>
        /// <param name="depth">index within the stack (zero-based)</param>
        /// <param name="value">the value to be stored at this index in the stack</param>
		private static void setAtDepth(IndexedStack<Sequence> stack, int depth, Sequence value)
        {
            // The depth can be at most one past the current top, so pushing grows the stack by one
            // slot; a smaller depth overwrites a sibling's stale entry.
            if (depth >= stack.size())
            {
                stack.push(value);
            }
            else
            {
                stack.set(depth, value);
            }
        }

        public bool isBeingComputed(AccumulatorFn.Phase phase)
        {
            return beingComputed == phase;
        }

        /// <summary>
        /// Process an item that matches the selection pattern. The item is either a node or an atomic
        /// value. This may happen more than once for a given node.
        /// </summary>
        /// <param name="item">the selected node or atomic value</param>
		public override void processItem(Item item)
        {
            FleetingNode node = (FleetingNode)item;
            // Attributes are skipped entirely, so accumulator rules never change the value at
            // attribute nodes.
            if (node.getNodeKind() == Type.ATTRIBUTE)
            {
                return;
            }

            ManualIterator iter = (ManualIterator)context.getCurrentIterator();
            iter.setContextItem(item);
            iter.incrementPosition();

            int nodeNr = node.getNodeNumber();
            if (lastPredescentNode != null && nodeNr == lastPredescentNode.getNodeNumber())
            {
                return; // the same node has already been sent to this watch (as startSelectedElement)
            }
            lastPredescentNode = node;

            Rule rule = preDescentMode.getRule(item, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.BEFORE;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " BEFORE " + Navigator.getPath(node) + ": " + Err.depictSequence(currentValue));
                }
            }

            // Leaf nodes are not on the node stack, so their depth is Count itself, one deeper
            // than their parent.
            int childDepth = nodeStack.Count;
            setAtDepth(preDescentStack, childDepth, currentValue);

            // Now do the postdescent rule if there is one, as this depends only on the accumulator value at the child node and doesn't wait for any children
            rule = postDescentMode.getRule(item, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.AFTER;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " AFTER " + Navigator.getPath(node) + ": " + Err.depictSequence(currentValue));
                }
            }
        }

        /// <summary>
        /// End Selected Element: a post-descent rule with end-tag event has been matched.
        /// </summary>
        /// <param name="locationId">the location of the event</param>
		public override void endSelectedParentNode(Location locationId)
        {
            FleetingNode node = nodeStack.Peek();
            int nodeNr = node.getNodeNumber();
            if (lastPostdescentNode != null && nodeNr == lastPostdescentNode.getNodeNumber())
            {
                return; // the same node has already been sent to this watch as processItem
            }
            lastPostdescentNode = node;

            // If a post-descent rule exists but none ran for this node, currentValue stays as it
            // was after the last child's rules.
            Rule rule = postDescentMode.getRule(node, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.AFTER;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " AFTER " + Navigator.getPath(node) + ": " + Err.depictSequence(currentValue));
                }
            }
        }

        public override void close()
        {
        }

        /// <summary>
        /// Get the accumulator value for a particular node, executing the phase-dependent rule and setting
        /// the value in the node if necessary. This is done for example when the function accum-before()
        /// is called in the streamed mode of streaming, where the value of the accumulator is not needed in
        /// the context of a switch or similar construct. It is also used for element nodes on entry (after
        /// applying the on-entry rule) and for all nodes on exit (apply the on-exit rule) - but in those cases
        /// the rule is executed as soon as possible as the node passes through, because the node must not be
        /// retained in the streamed input document.
        /// </summary>
        /// <param name="node">the node at which the accumulator value is needed</param>
        /// <returns>the accumulator value at this node</returns>

        public Sequence getPreDescentValue(FleetingNode node)
        {
            // If the node has not been reached yet, its pre-descent processing is forced now;
            // comparing node numbers assumes numbers rise in document order.
            if (lastPredescentNode == null || node.getNodeNumber() > lastPredescentNode.getNodeNumber())
            {
                if (node is FleetingParentNode)
                {
                    startSelectedParentNode((FleetingParentNode)node, Loc.NONE);
                } else
                {
                    processItem(node);
                }
            }
            // Checking currentValue first reports an error from any earlier rule, even if this
            // node's stored slot is not an error.
            detectErrorValue(currentValue);

            // The value is on the stack
            Sequence value = preDescentStack.get(node.getDepth());
            // Reading by depth only works while the node is still an ancestor of the stream
            // position or the node just reached; later siblings overwrite its slot.
            detectErrorValue(value);
            return value;
        }

        public Sequence getPreDescentValueAtDepth(int depth)
        {
            Sequence value = preDescentStack.get(depth);
            detectErrorValue(value);
            return value;
        }

        public Sequence getPostDescentValue(FleetingNode node)
        {
            if (node == null)
            {
                // A null node means the element currently on top of the node stack.
                node = nodeStack.Peek();
            }
            if (lastPostdescentNode == null || node.getNodeNumber() > lastPostdescentNode.getNodeNumber())
            {
                if (node is FleetingParentNode)
                {
                    // For a parent node this always runs the end-tag rule for the top of the node
                    // stack, whatever node was passed in.
                    endSelectedParentNode(Loc.NONE);
                }
                else
                {
                    processItem(node);
                }
            }
            Sequence value = currentValue;
            detectErrorValue(value);
            return value;
        }
	}
}
