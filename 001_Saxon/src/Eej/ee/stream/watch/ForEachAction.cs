namespace Saxon.Eej.ee.stream.watch
{
    using Saxon.Eej.ee.stream.feed;
    using Saxon.Eej.ee.stream.om;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.elab;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// <p>A process that evaluates an xsl:for-each instruction.</p>
    /// </summary>

	public class ForEachAction : ItemFeed
    {
        private readonly Expression action;       // the body of the for-each expression
        protected internal XPathContext bodyContext;   // context to use when computing the action expression
        protected internal readonly WatchManager watchManager;
        private Inversion inversion;             // inversion of the action

        protected internal PullEvaluator actionPuller;
        private readonly bool actionIsConsuming;

        /// <summary>
        /// Create a process that iterates over a node sequence.
        /// </summary>
        /// <param name="watchManager">the registry of WatchId objects for FleetingNodes that are to be kept alive</param>
        /// <param name="expression">the for-each expression</param>
        /// <param name="result">destination for the results</param>
        /// <param name="context">the dynamic context</param>
		public ForEachAction(WatchManager watchManager, Expression expression, ItemFeed result, XPathContext context) : base(expression, result, context)
        {
                this.watchManager = watchManager;
                this.action = ((ContextSwitchingExpression)expression).getActionExpression();
                // Streamability is decided once from the action body and picks one of two paths
                // for every selected item.
                this.actionIsConsuming = Streamability.getSweep(action) == Sweep.CONSUMING;
                // If the first action is to be non-streaming, we have to process it the old-fashioned non-streaming way, one item at a time
                if (actionPuller == null && !actionIsConsuming)
                {
                    // Non-consuming bodies are turned into a pull evaluator up front so each item
                    // can be evaluated at once.
                    actionPuller = action.makeElaborator().elaborateForPull();
                }
        }

        /// <summary>
        /// Set the inversion for this action (this is the deferred form of the streamable XSLT code needed to process the action).        
        /// </summary>
        /// <param name="inversion">the inverted code</param>

        public void setInversion(Inversion inversion)
        {
            this.inversion = inversion;
        }

        protected internal Inversion getInversion()
        {
            return inversion;
        }

        protected internal WatchManager getWatchManager()
        {
            return watchManager;
        }

        protected internal Expression getAction()
        {
            return action;
        }

        protected internal bool isActionConsuming()
        {
            return actionIsConsuming;
        }

        protected internal XPathContext getBodyContext()
        {
            return bodyContext;
        }

        /// <summary>
        /// Set up the dynamic context.
        /// </summary>
        /// <param name="terminator">to effect early termination</param>
		public override void open(Terminator terminator)
        {
            base.open(terminator);
            makeBodyContext();
        }

        protected internal void makeBodyContext()
        {
            bodyContext = getContext().newMinorContext();
            ManualIterator iter = new ManualIterator();
            bodyContext.setCurrentIterator(iter);
        }
        
        /// <summary>
        /// Process a non-atomic item
        /// </summary>
        /// <param name="node">the item to be processed</param>
		public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // A consuming body has to see the node's content, so it is handed to an inverted watch
            // anchored on this node instead of being run now.
            if (actionIsConsuming)
            {
                startSelectedNode(node);
                ItemFeed resultFeed = new NoOpenOrCloseFeed(getResultFeed(), bodyContext);
                // This assumes setInversion has been called before the first node arrives.
                Watch watch2 = inversion.getWatch(watchManager, resultFeed, bodyContext);
                watch2.setAnchorNode(node);
                watchManager.addWatch(watch2, true);
                return null;
            }

            ManualIterator iter = (ManualIterator)bodyContext.getCurrentIterator();
            iter.setContextItem(node);
            iter.incrementPosition();

            // The following call is used to process all the node's children in a regular fashion.
            // However, those children were actually streamed by the external document iterator.

            ItemFeed.processItems(actionPuller.Invoke(bodyContext), getResultFeed());
            return null;
        }

        private void startSelectedNode(FleetingNode node)
        {
            ManualIterator iter = (ManualIterator)bodyContext.getCurrentIterator();
            iter.setContextItem(node);
            iter.incrementPosition();
        }

        /// <summary>
        /// Process a selected item. This means processing the body.
        /// Note that for streaming we will normally come here only for
        /// atomic values; non-atomic values will be caught by the startNavigationEvent
        /// method
        /// </summary>
        /// <param name="it">the item that has been selected, for example by xsl:apply-templates</param>
        public override void append(Item it)
        {
            if (actionIsConsuming && it is FleetingParentNode) {
                XPathContext c2 = bodyContext;
                ItemFeed resultFeed = new NoOpenOrCloseFeed(getResultFeed(), c2);
                Watch watch = inversion.getWatch(watchManager, resultFeed, c2);
                // If the watch matches the node itself, the whole node is available, so the watch
                // is run right away and closed.
                if(watch.matchesNode((FleetingParentNode)it, c2)) {
                    startSelectedNode((FleetingNode)it);
                    watch.open(Terminator.getInstance());
                    watch.processItem(it);
                    watch.close();
                    endSelectedParentNode(Loc.NONE);
                } else {
                    startSelectedNode((FleetingNode)it);
                    watch.setAnchorNode((FleetingParentNode)it);
                    watch.open(Terminator.getInstance());
                    // Otherwise the watch is registered and fed as later events arrive.
                    getWatchManager().addWatch(watch, true);
                }
            }  else {
                if (actionPuller == null) {
                    // We might have already set up actionPuller, if it was set up in the constructor, above.
                    actionPuller = action.makeElaborator().elaborateForPull();
                }
                XPathContext c2 = bodyContext;
                ManualIterator iter = (ManualIterator)c2.getCurrentIterator();
                iter.setContextItem(it);
                iter.incrementPosition();
                Outputter output = getNextOutputter();
                try {
                    SequenceTool.supply(actionPuller(c2), output.append);
                } catch (UncheckedXPathException err) {
                    // Errors wrapped as unchecked by the pull evaluation are unwrapped so callers
                    // see the XPathException itself.
                    throw err.getXPathException();
                }
            }
        }

        /// <summary>
        /// Notification of end tag + node. This must only ever be called when the
        /// action expression is non-streamable. It therefore doesn't do anything.
        /// </summary>
        /// <param name="locationId"> location Id for diagnostics</param>
		public override void endSelectedParentNode(Location locationId)
        {
        }

        /// <summary>
        /// Finish the iteration.
        /// </summary>
        public override void close()
        {
            base.close();
            // bodyContext is not closed because its output state may be needed by the diagnostics expression
        }
    }

}
