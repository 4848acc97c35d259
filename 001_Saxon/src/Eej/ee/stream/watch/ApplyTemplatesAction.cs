/*
 * Runs streamed xsl:apply-templates: each selected node or item is matched against the mode's
 * template rules and the result is written to the next outputter. Parent nodes arrive through
 * startSelectedParentNode at their start event. There, a matched rule whose body is not consuming
 * runs at once, while a consuming body is deferred to a watch built from its inversion and
 * anchored at the node. Built-in rules either register further watches (a deep copy, or nested
 * actions of this class for the children) or apply templates to the attributes directly. Other
 * items go through append, which calls a template or built-in rule synchronously. open must run
 * first, because every path reads the ManualIterator and parameters that open installs in
 * localContext.
 */
namespace Saxon.Eej.ee.stream.watch
{
    using om;
    using Saxon.Eej.ee.stream.feed;
    using Saxon.Eej.ee.trans;
    using Saxon.Hej;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Hej.@event;

    /// <summary>
    /// <p>A action that invokes template rules for the selected nodes.</p>
    /// </summary>

	public class ApplyTemplatesAction : ItemFeed
    {
        /// <summary>
        /// Selects the child nodes of the anchor node; the nested actions created for shallow-copy
        /// and apply-to-children use it to receive the children of the node being processed.
        /// </summary>
        private static readonly AncestorQualifiedPattern CHILD_NODE_SELECTION = 
            new AncestorQualifiedPattern(new NodeTestPattern(MultipleNodeKindTest.CHILD_NODE), AnchorPattern.getInstance(), 9);

        private Component.M mode; // the mode invoked on apply-templates
        /// <summary>
        /// Shared by every selected item, so its ManualIterator's position counts parent nodes and
        /// other items together, one increment per item.
        /// </summary>
        private XPathContextMajor localContext;  // context to use for the children
        private WatchManager watchManager;
        /// <summary>
        /// Either assembled in open from the expression's with-param children, or supplied by
        /// setActualParams when a nested action has no expression.
        /// </summary>
        private ParameterSet actualParams;       // assemblage of with-param values to be used in the body of the for-each
        private ParameterSet tunnelParams;       // assemblage of with-param values to be available for tunnel calls
        internal bool tracing;

        /// <summary>
        /// Create a process that iterates over a node sequence.
        /// </summary>
        /// <param name="expression">the apply-templates expression</param>
        /// <param name="result">destination for the results</param>
        /// <param name="context">the dynamic context</param>
        public ApplyTemplatesAction(Expression expression, ItemFeed result, XPathContext context) 
            : base(expression, result, context)
        {
            // Read once here, so changing the controller's tracing state later has no effect on
            // this action.
            this.tracing = context.getController().isTracing();
        }

        /// <summary>
        /// Set up a singleton focus on the item to be processed
        /// </summary>
        /// <param name="terminator">expresses a desire to terminate early once the first n results have been returned</param>
        public override void open(Terminator terminator)
        {
            // The base class is opened before getExpression and getContext are used below.
            base.open(terminator);
            ITemplateCall call = (ITemplateCall)getExpression();
            // Nested actions are created with a null expression; they skip assembly, and the
            // parameter sets copied into them with the setters are kept.
            if(call != null) {
                // Parameter values are evaluated once, against the outer context, and reused for
                // every selected item.
                computeActualParams(call.getActualParams());
                computeTunnelParams(call.getTunnelParams());
            }
            // A new major context, so the mode, parameters and stack frames set on it for the
            // children leave the caller's context unchanged.
            localContext = getContext().newContext();
            ManualIterator iter = new ManualIterator();
            localContext.setCurrentIterator(iter);
            localContext.setCurrentComponent(mode);
            localContext.setLocalParameters(actualParams);
            localContext.setTunnelParameters(tunnelParams);
            localContext.setCurrentMode(mode);
            localContext.setCurrentComponent(mode);
            localContext.setCurrentGroupIterator(null);
            localContext.setCurrentMergeGroupIterator(null);
            // ContextOriginator is left as ITEM_SEQUENCE for now
        }

        /// <summary>
        /// Replaces any parameter set supplied earlier through setActualParams.
        /// </summary>
        public void computeActualParams(WithParam[] actualParameters) {
            actualParams = Instruction.assembleParams(getContext(), actualParameters);
        }

        public void computeTunnelParams(WithParam[] tunnelParameters) {
            tunnelParams = Instruction.assembleTunnelParams(getContext(), tunnelParameters);
        }

        public void setActualParams(ParameterSet @params) {
            actualParams = @params;
        }
        
        public void setTunnelParams(ParameterSet @params) {
            tunnelParams = @params;
        }

        protected internal XPathContext getLocalContext() {
            return localContext;
        }

        public void setMode(Component.M mode) {
            this.mode = mode;
        }

        public Component getMode() {
            return mode;
        }

        public void setWatchManager(WatchManager watchManager) {
            this.watchManager = watchManager;
        }

        /// <summary>
        /// Process a selected element node.
        /// </summary>
        /// <param name="node">the selected node.</param>
        /// <param name="locationId">location of the instruction in the styleshet (for tracing)</param>
		public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // Paired with endCurrentItem in endSelectedParentNode.
            if (tracing)
            {
                getContext().getController().getTraceListener().startCurrentItem(node);
            }
            // The cast relies on open having installed a ManualIterator; calling this before open
            // fails.
            ManualIterator iter = (ManualIterator)localContext.getCurrentIterator();
            iter.setContextItem(node);
            iter.incrementPosition();

            ComponentInversion inversion = null;
            // Virtual, so the apply-imports subclass can return the next rule in the chain instead
            // of the best match.
            Rule rule = getRule(node);

            // Created before the branches, for the attribute and non-consuming template paths; the
            // other paths write through their own feeds instead.
            StreamingSequenceWriter output = new StreamingSequenceWriter(getPipelineConfiguration(), getNextOutputter());
            if (rule == null) {
                BuiltInRuleSet builtInRuleSet = mode.getActor().getBuiltInRuleSet();
                if (builtInRuleSet is RuleSetWithWarnings) {
                    ((RuleSetWithWarnings)builtInRuleSet).outputWarning(node, localContext);
                }
                // Only the first tactic selects the case; the default case below looks at the
                // whole list.
                BuiltInRules[] tactics = builtInRuleSet.getActionForParentNodes(node.getNodeKind());
                switch(tactics[0]) {
                    case BuiltInRules.DEEP_COPY:
                    {
                        // The rest of the node is copied by a copy-of watch anchored at this node
                        // as its events stream past, writing to this action's result feed.
                        Watch watch = CopyOfFeed.getWatch(
                            new NoOpenOrCloseFeed(getResultFeed(), getContext()), 
                            AnchorPattern.getInstance(), watchManager, getContext());
                        watchManager.addWatch(watch, true);
                        return null;
                    } 
                    case BuiltInRules.FAIL:
                    {
                        // XTDE0555 is the XSLT error code for a node that no template rule matches
                        // in a mode whose built-in behaviour is to fail.
                        XPathException e = new XPathException(
                            "No user-defined template rule matches the node " + Navigator.getPath(node),
                            "XTDE0555");
                        e.setLocator(locationId);
                        throw e;
                    }
                    case BuiltInRules.DEEP_SKIP:
                    {
                        // Nothing is registered, so the node's descendants produce no output.
                        return null;
                    }
                    case BuiltInRules.SHALLOW_COPY:
                    {
                        XPathContextMajor c = localContext;
                        Outputter saxonDestination = getNextOutputter();
                        // The shallow copy of the node is emitted by this feed, and a nested
                        // action registered on the children supplies its content.
                        ShallowCopyEventFeed feed = new ShallowCopyEventFeed(mode.getActor(),
                            new DecomposingFeed(saxonDestination, c), c);
                        // Null expression: open will not assemble parameters, so the current sets
                        // are copied in by the setters below.
                        ApplyTemplatesAction action = new ApplyTemplatesAction(null, feed, c);
                        action.setMode(mode);
                        action.setWatchManager(watchManager);
                        action.setActualParams(actualParams);
                        action.setTunnelParams(tunnelParams);
                        watchManager.addWatch(new Trigger(CHILD_NODE_SELECTION, action, c), true);
                        return null;
                    }
                    default:
                    {
                        bool attsChecked = false;
                        bool childrenChecked = false;
                        // Collects the tactics that ask for templates on attributes or on
                        // children; other tactics in the list are ignored here.
                        foreach (BuiltInRules tactic1 in tactics)
                        {
                            if (tactic1 == BuiltInRules.APPLY_TEMPLATES_TO_ATTRIBUTES)
                            {
                                attsChecked = true;
                            }
                            else if (tactic1 == BuiltInRules.APPLY_TEMPLATES_TO_CHILDREN)
                            {
                                childrenChecked = true;
                            }
                        }
                        // Only elements have attributes; they are read from the node now, at its
                        // start event, and processed with the mode's non-streaming applyTemplates.
                        if (attsChecked && node.getNodeKind() == Type.ELEMENT)
                        {
                            SequenceIterator allAtts = node.iterateAttributeAxis(AnyGNode.TEST);
                            // A separate context whose focus tracks the attribute iterator, so
                            // position() counts attributes and not the selected nodes in
                            // localContext.
                            XPathContextMajor atts = localContext.newContext();
                            atts.trackFocus(allAtts);
                            mode.getActor().applyTemplates(actualParams, tunnelParams,
                                                           null, new ComplexContentOutputter(output), atts, locationId);
                        }
                        if (childrenChecked)
                        {
                            // The nested action for the children writes to this action's result
                            // feed.
                            ItemFeed feed = new NoOpenOrCloseFeed(getResultFeed(), localContext);
                            ApplyTemplatesAction action = new ApplyTemplatesAction(null, feed, getContext());
                            action.setMode(mode);
                            action.setWatchManager(watchManager);
                            action.setActualParams(actualParams);
                            action.setTunnelParams(tunnelParams);
                            Watch watch = new Trigger(CHILD_NODE_SELECTION, action, localContext);
                            watchManager.addWatch(watch, true);
                        }
                        break;
                    }
                }
            } else {
                TemplateRuleEE ruleEE = (TemplateRuleEE)rule.getAction();
                // initialize is called before getBody so the body reflects any preparation the
                // rule needs.
                ruleEE.initialize();
                Expression action = ruleEE.getBody();
                Sweep sweep = Streamability.getSweep(action);
                // A body that does not consume the node's descendants can be evaluated now, at the
                // start event, before any child arrives.
                if (sweep != Sweep.CONSUMING) {
                    // invoke the template to compute the children
                    localContext.openStackFrame(ruleEE.getStackFrameMap());
                    localContext.setLocalParameters(actualParams);
                    localContext.setTunnelParameters(tunnelParams);

                    localContext.setCurrentTemplateRule(rule);
                    localContext.setCurrentMode(mode);
                    localContext.setCurrentComponent(mode);
                    localContext.setCurrentMergeGroupIterator(null);

                    // Runs the body synchronously into the streaming writer.
                    action.process(new ComplexContentOutputter(output), localContext);
                } else {
                    // the template body is consuming, so its streaming can be deferred
                    // until the node arrives.
                    inversion = (ComponentInversion)ruleEE.getInversion();
                    // For a consuming body only the context is prepared here; evaluation happens
                    // later in the inversion's watch.
                    localContext.openStackFrame(inversion.getStackFrame());
                    localContext.setLocalParameters(actualParams);
                    localContext.setTunnelParameters(tunnelParams);

                    localContext.setCurrentTemplateRule(rule);
                    localContext.setCurrentMode(mode);
                    localContext.setCurrentComponent(mode);
                    localContext.setCurrentMergeGroupIterator(null);
                }
            }

            // Set only in the consuming branch; the watch is anchored at the node so it sees that
            // node's descendants as they stream.
            if (inversion != null) {
                // the template code was designed for streaming. It has been supplied with inverted code to absorb the result tree
                // as the selected parent node arrives.
                Watch watch = inversion.getWatch(watchManager, new NoOpenOrCloseFeed(getResultFeed(), getContext()),localContext);
                watch.setAnchorNode(node);
                watchManager.addWatch(watch, true);
            }
            // Every path returns null; output goes through the outputter, feeds or registered
            // watches, never through a returned receiver.
            return null;
        }

        /// <summary>
        /// Get the rule that is to be applied to a particular node.
        /// </summary>
        /// <returns>the rule that should be applied to the current node. This could
        /// be a built-in rule</returns>

        protected internal virtual Rule getRule(FleetingNode node)
        {
            // Rule from the mode's actor for the node in localContext; null means the built-in
            // rule set applies.
            return mode.getActor().getRule(node, localContext);
        }

        /// <summary>
        /// Notify that an item has been selected. Overrides the underlying
        /// action's process() method
        /// </summary>
        /// <param name="item">the selected item</param>
		public override void append(Item item)
        {
            // Items are ignored once hasFailed reports an earlier failure, so one dynamic error
            // does not produce output from later items.
            if (!hasFailed()) {
                if (tracing)
                {
                    getContext().getController().getTraceListener().startCurrentItem(item);
                }
                ManualIterator iter = (ManualIterator)localContext.getCurrentIterator();
                iter.setContextItem(item);
                iter.incrementPosition();

                Rule rule1 = mode.getActor().getRule(item, localContext);
                // Recorded before evaluation so apply-imports in the rule body, or a subclass's
                // getRule, can find the current rule; it is null when no rule matched.
                localContext.setCurrentTemplateRule(rule1);
                localContext.setCurrentComponent(mode);
                localContext.setCurrentMode(mode);

                // A fresh outputter per item, wrapping a streaming writer on the next outputter.
                ComplexContentOutputter output = new ComplexContentOutputter(new StreamingSequenceWriter(getPipelineConfiguration(), getNextOutputter()));
                if (rule1 == null) {
                    BuiltInRuleSet builtInRuleSet = mode.getActor().getBuiltInRuleSet();
                    try {
                        // The built-in rule is applied to the item synchronously, with the same
                        // parameters as a template rule would get.
                        builtInRuleSet.process(item, actualParams, tunnelParams, output, localContext, Loc.NONE);
                    } catch (XPathException e) {
                        // Errors go to dynamicError instead of propagating; the early return also
                        // skips the endCurrentItem trace call.
                        dynamicError(e);
                        return;
                    }
                } else {
                    TemplateRule ruleExec = (TemplateRule)rule1.getAction();
                    ruleExec.initialize();
                    // A new stack frame for each item, sized by the rule's own frame map, so local
                    // variables of one item are not seen by the next.
                    localContext.openStackFrame(ruleExec.getStackFrameMap());
                    try {
                        ruleExec.apply(output, localContext);
                    }
                    catch (XPathException e) {
                        dynamicError(e);
                        return;
                    }
                }
                if (tracing)
                {
                    getContext().getController().getTraceListener().endCurrentItem(item);
                }
            }

        }

        /// <summary>
        /// Notify the end of a selected element.
        /// </summary>
        /// <param name="locationId">ignored in this implementation.</param>
		public override void endSelectedParentNode(Location locationId)
        {
            if (tracing)
            {
                // Reports the context item of the outer context, not of localContext, as the item
                // whose processing has ended.
                getContext().getController().getTraceListener().endCurrentItem(getContext().getContextItem());
            }
        }

        /// <summary>
        /// Notify the end of the sequence of selected nodes
        /// </summary>
        public override void close()
        {
            base.close();
            // don't close localContext because its temporary output state might have been needed
        }

    }
}
