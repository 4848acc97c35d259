using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Impl.Parallel;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// This class represents an xsl:stream instruction, or the streaming part of a saxon:stream() function call.
    /// It contains the action (inverted body) and also the body itself, which is used when
    /// invoking streaming of the document because the streaming process also needs to operate in non-streaming
    /// mode if the document being streamed is a temporary tree.
    /// </summary>

    public class StreamInstr : SourceDocument
    {
        /// <summary>
        /// The inverted streaming plan; null until prepareForStreaming succeeds, and left null when
        /// a fallback expression is returned instead.
        /// </summary>
        private Inversion action;

        public StreamInstr(Expression hrefExp, Expression body, ParseOptions options) : base(hrefExp, body, options)
        {
        }

        /**
         * Set the space stripping rules that are to be applied to the XML document
         *
         * @param rule the space-stripping rules to be applied
         */

        public override void setSpaceStrippingRule(SpaceStrippingRule rule) {
            parseOptions = parseOptions.withSpaceStrippingRule(rule);
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) {
            // The body runs with the streamed document node as context item, in striding posture.
            ContextItemStaticInfo bodyContextItemType = getConfiguration().makeContextItemStaticInfo(NodeKindType.DOCUMENT);
            bodyContextItemType.setContextPostureStriding();
            hrefOp.optimize(visitor, contextItemType);
            // The streaming flag is set only while the body is optimized and then put back, so the
            // href and any enclosing code are optimized under the caller's setting.
            bool inStreaming = visitor.isOptimizeForStreaming();
            visitor.setOptimizeForStreaming(true);
            bodyOp.optimize(visitor, bodyContextItemType);
            visitor.setOptimizeForStreaming(inStreaming);
            return this;
        }

        /**
         * Prepare the instruction for streaming. We attempt to create a "streaming plan", represented
         * in the form of an Inversion, which allows the instruction to be retried without the
         * compile-time cost of re-doing the streamability analysis every time it's needed.
         * If the instruction is not streamable, we fall back to the non-streaming plan that ignores
         * the xsl:stream instruction but simply returns its content.
         *
         * @return either an expression representing the fallback evaluation plan, or
         * this instruction, now holding the inverted streaming evaluation plan
         * @throws XPathException if streaming was requested but the expression is not streamable
         */

        public Expression prepareForStreaming(PackageData pack)  {
            Configuration config = pack.getConfiguration();
            // The return value is discarded; only the call is made.
            pack.getLocalLicenseId();
            List<string> reasonForFailure = new List<string>();
            // Streamed nodes that the body passes on to its result are copied, and the copies made explicit before the analysis.
            config.obtainOptimizer().makeCopyOperationsExplicit(this, bodyOp);
            // A non-null result means the body is not streamable and fallback is configured, so
            // the non-streaming expression replaces this one and no inversion is built.
            Expression fallback = checkStreamability(reasonForFailure, config.isStreamabilityEnabled(), false);
            if (fallback != null) {
                return fallback;
            }
            action = Inversion.invertExpression(getBody(), false);
            return this;
        }

        /**
         * Prepare for streaming: this is a safety provision, in case the prepareForStreaming()
         * request wasn't actioned at compile-time
         * @throws XPathException if it's not possible to evaluate in streaming mode
         */
        public override void prepareForStreaming() {
            // Lazily builds the plan when the compile-time call did not run, so evaluation never
            // proceeds with a null action.
            if (action == null) {
                prepareForStreaming(getPackageData());
            }
        }

        /// <summary>
        /// Returns null when the body is streamable; otherwise either reports a warning and returns
        /// a plain SourceDocument, or throws XTSE3430, depending on the STREAMING_FALLBACK feature.
        /// </summary>
        public Expression checkStreamability(IList<string> reasons, bool enabled, bool strict) {
            Configuration config = getConfiguration();
            bool ok;
            if (!enabled) {
                reasons.Add("Streaming is disabled for this Saxon Configuration");
                ok = false;
            } else {
                // The body is analysed as striding over any item type, and only a grounded result
                // counts as streamable.
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(AnyItemType.getInstance(), true, Posture.STRIDING);
                info.setStrictStreamabilityRules(strict);
                PostureAndSweep pas = Streamability.getStreamability(getBody(), info, reasons);
                ok = pas.getPosture() == Posture.GROUNDED;
                // An incremental posture with no recorded reason means the body would hand
                // streamed nodes back to the caller, so that is given as the reason.
                if (!ok && reasons.Count == 0 && Streamability.isIncrementalPosture(pas.getPosture())) {
                    reasons.Add("The instruction returns nodes from the streamed input document.");
                }
            }

            if (!ok) {
                bool fallbackToNonStreaming = config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK);
                if (fallbackToNonStreaming) {
                    reasons.Add("Falling back to non-streaming implementation");
                }
                // Every collected reason becomes one bulleted line, so the message lists all
                // causes at once.
                StringBuilder message = new StringBuilder("The body of the xsl:source-document instruction is not streamable");
                foreach (string s in reasons) {
                    message.append("\n  *  ").append(s);
                }
                XmlProcessingIncident incident = new XmlProcessingIncident(message.ToString(), "XTSE3430", getLocation()).asWarning();
                // Flagged as a static error even when reported only as a warning.
                incident.setStaticError(true);
                if (fallbackToNonStreaming) {
                    config.makeErrorReporter().report(incident);
                    return new SourceDocument(getHref(), getBody(), parseOptions);
                } else {
                    throw XPathException.fromXmlProcessingError(incident);
                }
            }
            return null;
        }

        public override bool mayCreateNewNodes() {
            // Bit 8388608 of the body's special properties decides the answer; when it is set, no
            // new nodes are reported.
            return !getBody().hasSpecialProperty(8388608);
        }

        /**
         * Compute the dependencies of an expression, as the union of the
         * dependencies of its subexpressions. (This is overridden for path expressions
         * and filter expressions, where the dependencies of a subexpression are not all
         * propagated). This method should be called only once, to compute the dependencies;
         * after that, getDependencies should be used.
         *
         * @return the depencies, as a bit-mask
         */

        public override int computeDependencies() {
            int dependencies = 0;
            dependencies |= getHref().getDependencies();
            // Ignore the focus dependencies of the body.
            dependencies |= getBody().getDependencies() & ~30;
            return dependencies;
        }

        /**
         * Compute the special properties of this expression. These properties are denoted by a bit-significant
         * integer, possible values are in class {@link StaticProperty}. The "special" properties are properties
         * other than cardinality and dependencies, and most of them relate to properties of node sequences, for
         * example whether the nodes are in document order. The default implementation returns no special properties.
         *
         * @return a set of flags indicating static properties of this expression
         */

        protected internal override int computeSpecialProperties() {
            // When the body has property 4194304, this returns the fixed property set 655360
            // instead of the combined default.
            if (getBody().hasSpecialProperty(4194304)) {
                // Ignore the subexpression ${href}, which computes a value that is independent of the
                // items in the sequence that this instruction returns, as it only controls where
                // those items are obtained from.
                return 655360;
            } else {
                return base.computeSpecialProperties();
            }
        }

        public Inversion getAction() {
            return action;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings variables that need to be re-bound
         */

        public override Expression copy(RebindingMap rebindings) {
            StreamInstr exp = new StreamInstr(getHref().copy(rebindings), getBody().copy(rebindings), parseOptions);
            exp.setRetainedStaticContext(getRetainedStaticContext());
            ExpressionTool.copyLocationInfo(this, exp);
            // A copy of a prepared instruction is prepared again, so it carries its own inversion
            // rather than sharing this one's.
            if (action != null) {
                try {
                    exp.prepareForStreaming(getPackageData());
                } catch (XPathException) {
                    // The original already passed preparation, so a failure on the copy is treated
                    // as an internal inconsistency.
                    throw new AssertionError("Failure while preparing copy of xsl:stream instruction for streaming");
                }
            }
            return exp;
        }

        /**
         * Push method: used when the stream uses declarative patterns to evaluate a streamable path.
         *
         * @param output to receive results of this expression
         * @param context describes the run-time context for evaluation of the
         *                expression
         * @throws XPathException if a dynamic error occurs
         */

        public override void push(Outputter output, XPathContext context) {
            PackageData pack = getPackageData();
            // When the package is set to fall back, the inherited non-streaming evaluation is used
            // and no watches are built.
            if (pack is StylesheetPackage && ((StylesheetPackage) pack).isFallbackToNonStreaming()) {
                base.push(output, context);
                return;
            }
            Controller controller = context.getController();
            XPathContextMajor context0 = context.newContext();
            // The body starts with no current template rule.
            context0.setCurrentTemplateRule(null);
            WatchManager watchManager = new WatchManager(controller.makePipelineConfiguration());
            watchManager.setXPathContext(context);
            watchManager.setOutputter(output);
            // Accumulators are registered on the watch manager before parsing starts, so their
            // rules can see every event.
            if (((AccumulatorRegistryEE) getRetainedStaticContext().getPackageData().getAccumulatorRegistry()) != null && accumulators != null) {
                AccumulatorRegistryEE.registerSelectedAccumulators(watchManager, accumulators);
            }
            Receiver detector = new ContentDetector(watchManager);

            // Annotation stripping is placed in front of the detector, so watches receive events
            // without type annotations.
            if (getPackageData() is StylesheetPackage && ((StylesheetPackage) getPackageData()).isStripsTypeAnnotations()) {
                detector = getConfiguration().getAnnotationStripper(detector);
            }

            // Ensures the action exists before the stream watch is built from it.
            if (action == null) {
                prepareForStreaming(getPackageData());
            }

            watchManager.addWatch(new StreamWatch(action, watchManager, context0), true);

            // The href is evaluated against the caller's context, not the body's context.
            string href = ((AtomicValue) getHref().evaluateItem(context)).getStringValue();
            bool timing = controller.getConfiguration().isTiming();
            if (timing) {
                try {
                    controller.getConfiguration().getLogger().info("Streaming " + ResolveURI.makeAbsolute(href, getStaticBaseURIString()));
                }
                catch (System.UriFormatException) {
                    controller.getConfiguration().getLogger().info("Streaming " + href);
                }
            }
            try {
                DocumentFn.sendDoc(href, getStaticBaseURIString(), getPackageData(), context, getLocation(), detector, parseOptions);
            }
            catch (QuitParsingException e) {
                e.maybeSetLocation(getLocation());
                e.maybeSetContext(context);
                if (timing) {
                    controller.getConfiguration().getLogger().info("Streaming " + href + " : early exit ");
                }
                throw;
            }
        }

        /// <summary>
        /// Pull evaluation runs the push evaluator and adapts its output into an iterator.
        /// </summary>
        public override SequenceIterator iterate(XPathContext context)  {
            return new PushToPull(makeElaborator().elaborateForPush(), context).getIterator();
        }

        /**
         * Process the instruction, ignoring an early exit from parsing.
         *
         * @param output  the destination for the result
         * @param context the XPath dynamic evaluation context
         * @throws XPathException if evaluation fails
         */

        public override void process(Outputter output, XPathContext context)  {
            // An early exit from parsing ends processing normally; results already written are
            // kept.
            try
            {
                base.process(output, context);
            }
            catch (QuitParsingException)
            {
                // no action
            }
        }

        /**
         * Return the tag name of the element used when exporting the instruction
         *
         * @return the tag name
         */
        public override string getExportTag() {
            // Export uses "stream", not the tag of the base class.
            return "stream";
        }

        public override Elaborator getElaborator()
        {
            return new StreamInstrElaborator();
        }

        /// <summary>
        /// An elaborator for an xsl:stream instruction - the instruction itself is actually irrrelevant, because
        /// push mode only ever uses the compiled internal data embodied in the child operand and/or the Inversion,
        /// so it's sufficient to fold that into the evaluator, we don't need to hold a reference to the run-time
        /// expression.
        /// </summary>
        public class StreamInstrElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush() {
                StreamInstr expr = (StreamInstr)getExpression();
                // Early exits raised by the parser itself are absorbed; only those notified by a
                // consumer propagate.
                return (output, context) =>
                {
                    try
                    {
                        expr.push(output, context);
                    }
                    catch (QuitParsingException e)
                    {
                        if (e.isNotifiedByConsumer())
                        {
                            throw;
                        }
                    }
                    catch (XPathException e)
                    {
                        // Other errors gain this instruction's location and, when none is set,
                        // error code FODC0002.
                        throw e.maybeWithLocation(expr.getLocation())
                            .maybeWithErrorCode("FODC0002");
                    }

                    return null;
                };
            }

            public override PullEvaluator elaborateForPull() {
                PushEvaluator pusher = elaborateForPush();
                return context => new PushToPull(pusher, context).getIterator();
            }
        }
    }
}
