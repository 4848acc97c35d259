/*
 * Streaming support for xsl:merge. At compile time, checkStreamability ensures a merge source's
 * row select is wrapped in snapshot() and checks that the inner expression is striding. It then
 * stores an inversion of the snapshot call on the source; on failure it either warns and marks the
 * source non-streamable or throws a static error. At run time, makeSourceIterators creates one
 * iterator per document named by for-each-source. Each iterator is driven by a MergePusher that
 * parses the document through a WatchManager running the stored inversion, and its items are
 * mapped by the merge key function.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Impl.Parallel;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using TinyTree = Saxon.Hej.tree.tiny.TinyTree;
using Saxon.Hej.value;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streaming support for the merge instruction
    ///
    public class MergeInstrAdjunct : StreamingAdjunct
    {
        ///
        /// Check the streamability of the merge instruction. If it's streamable, the expression in the select
        /// attribute of each merge-source must be a call on snapshot(), and the argument to snapshot() will be the
        /// expression that actually gets streamed. It can use the context item as long as it's streaming.
        ///
        /// configuration options
        /// 
        /// If, in checking something errors were found
        public static void checkStreamability(MergeInstr.MergeSource mergeSource, Saxon.Hej.Configuration config)
        {

            // With the streamability property set to "off", streaming is rejected before any
            // expression is examined.
            string option = config.getConfigurationProperty<string>(Feature<string>.STREAMABILITY);
            bool ok = true;
            IList<String> reasons = new List<String>();
            if (option.Equals("off")) {
                reasons.Add("Streaming is disabled at the Saxon Configuration level");
                ok = false;
            } else {
                // The row select is analysed as if its context item were a streamed document node
                // with striding posture.
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(
                        NodeKindType.DOCUMENT, false, Posture.STRIDING);
                Expression action = mergeSource.getRowSelect();
                Expression actionWithoutSnapshot; // the select expression that appears below the snapshot()
                // Whichever branch runs, actionWithoutSnapshot ends up holding the snapshot() call
                // and action holds the expression inside it. When the row select lacks snapshot(),
                // the wrapped call is also written back to the source.
                if (action.isCallOn(typeof(SnapshotFn))) {
                    actionWithoutSnapshot = action;
                    action = ((SystemFunctionCall)action).getArg(0);
                } else {
                    actionWithoutSnapshot = SystemFunction.makeCall(
                            "snapshot", action.getRetainedStaticContext(), mergeSource.getRowSelect());
                    mergeSource.setRowSelect(actionWithoutSnapshot);
                }
                // Only the inner expression must be striding. When it is, the snapshot call is
                // analysed, adding to the same reasons list, and inverted without grouping to give
                // the plan that MergePusher runs.
                if (Streamability.getStreamability(action, info, reasons).getPosture() != Posture.STRIDING) {
                    ok = false;
                    reasons.Add("The select expression for the merge source is not striding");
                } else {
                    Streamability.getStreamability(actionWithoutSnapshot, info, reasons);
                    mergeSource.invertedAction = Inversion.invertExpression(actionWithoutSnapshot, false);

                }
            }
            // With fallback enabled, all reasons become one SXWN9024 warning and the source is
            // marked non-streamable; otherwise they become a static XTSE3430 error. For example,
            // reasons A and B give "Executing without streaming. A. B. ".
            if (!ok) {
                if (config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK)) {
                    StringBuilder message = new StringBuilder(120);
                    message.append("Executing without streaming. ");
                    foreach (string s in reasons) {
                        message.append(s + ". ");
                    }
                    XmlProcessingIncident incident = new XmlProcessingIncident(
                            message.ToString(), "SXWN9024").asWarning();
                    ErrorReporter eventReporter = config.makeErrorReporter();
                    eventReporter.report(incident);
                    mergeSource.streamable = false;
                } else {
                    StringBuilder message = new StringBuilder(120);
                    message.append("Streaming requested for xsl:merge, but the construct is not streamable. ");
                    foreach (string s in reasons) {
                        message.append(s + ". ");
                    }
                    XPathException e = new XPathException(message.ToString(), "XTSE3430");
                    e.setIsStaticError(true);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Every merge source must pass. Whichever of for-each-item or for-each-source is present
        /// must be grounded and motionless, and when neither is present the row select itself must
        /// be. The first failure returns roaming and free-ranging.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            IList<MergeInstr.MergeSource> msources = ((MergeInstr)getExpression()).getMergeSources();
            foreach (MergeInstr.MergeSource ms in msources) {
                // Equals compares the combined value, so both posture and sweep must match.
                if (ms.getForEachItem() != null && !Streamability.getStreamability(ms.getForEachItem(), contextInfo, reasons).Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS)) {
                    reasons.Add("The for-each-item expression, if present, must be grounded and motionless");
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
                if (ms.getForEachSource() != null && !Streamability.getStreamability(ms.getForEachSource(), contextInfo, reasons).Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS)) {
                    reasons.Add("The for-each-source expression, if present, must be grounded and motionless");
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
                if (ms.getForEachItem() == null && ms.getForEachSource() == null &&
                        !Streamability.getStreamability(ms.getRowSelect(), contextInfo, reasons).Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS)) {
                    reasons.Add("If neither of the attributes for-each-item or for-each-source is present, the select expression must be grounded and motionless");
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }

        /// <summary>
        /// Expects the source to have a for-each-source expression. Each item it yields is read as
        /// a document URI via its string value.
        /// </summary>
        public static IList<ContextMappingIterator> makeSourceIterators(MergeInstr.MergeSource ms, PackageData pd, XPathContext c1)
        {
            // It's streaming, so deal with the source documents one at a time in the order of the
            // source selection expression.
            IList<ContextMappingIterator> result = new List<ContextMappingIterator>();

            SequenceIterator iter = ms.getForEachSource().iterate(c1);
            Item source;
            while ((source = iter.next()) != null) {
                // Parse options are rebuilt for each document from the configuration defaults plus
                // the source's schema, validation mode, top-level type and accumulators.
                ParseOptions options = c1.getConfiguration().getParseOptions()
                        .withSchema(pd.getImportedSchema(""))
                        .withSchemaValidationMode(ms.validation)
                        .withTopLevelType(ms.schemaType)
                        .withApplicableAccumulators(ms.accumulators);
                string href = source.getStringValue();
                // The pusher's push output is converted into a pull iterator. That iterator
                // becomes the focus of a new minor context in which the merge key function maps
                // each item.
                SequenceIterator pushPullIterator = pushToPull(new MergePusher(ms, pd, href, options), c1);

                XPathContext forEachContext = c1.newMinorContext();
                forEachContext.trackFocus(pushPullIterator);
                ContextMappingIterator cmIterator = new ContextMappingIterator(new MergeInstr.MergeKeyMappingFunction(forEachContext, ms).map, forEachContext);
                result.Add(cmIterator);
            }
            // One iterator per document, in the order for-each-source yields them; no documents
            // gives an empty list.
            return result;
        }

        private static SequenceIterator pushToPull(MergePusher pusher, XPathContext c1)
        {
            // The lambda adapts processLeavingTail to the PushEvaluator shape that PushToPull
            // expects.
            PushToPull puller = new PushToPull(new PushEvaluator((o,c) => pusher.processLeavingTail(o,c)), c1);
            return puller.getIterator();
        }

        /// <summary>
        /// Internal class to support push evaluation of an xsl:source-document instruction to deliver a document as
        /// an input document for an xsl:merge instruction.
        /// </summary>
        public class MergePusher
        {
            /// <summary>
            /// The source, package, URI and parse options for one document, fixed when its iterator
            /// is created.
            /// </summary>
            private readonly MergeInstr.MergeSource ms;
            private readonly PackageData pd;
            private readonly string href;
            private readonly ParseOptions options;

            public MergePusher(MergeInstr.MergeSource ms, PackageData pd, String href, ParseOptions options)
            {
                this.ms = ms;
                this.pd = pd;
                this.href = href;
                this.options = options;
            }

            /// <summary>
            /// Builds a new WatchManager for one document that writes to output and carries the
            /// source's accumulators only when both the package and the source define them. It adds
            /// a single StreamWatch running the inversion stored by checkStreamability, and sendDoc
            /// then parses href into it. The method returns null, so no tail call remains.
            /// </summary>
            public TailCall processLeavingTail(Outputter output, XPathContext context)
            {
                Controller controller = context.getController();

                // The StreamWatch evaluates in this major context, which has no current template
                // rule.
                XPathContextMajor ec = context.newContext();
                ec.setCurrentTemplateRule(null);
                PipelineConfiguration pipeConf = controller.makePipelineConfiguration();
                pipeConf.setXPathContext(context);
                WatchManager watchManager = new WatchManager(pipeConf);
                watchManager.setXPathContext(context);
                watchManager.setOutputter(output);
                if (pd.getAccumulatorRegistry() != null && ms.accumulators != null) {
                    AccumulatorRegistryEE.registerSelectedAccumulators(watchManager, ms.accumulators);
                }
                Receiver sender = watchManager;
                // sender is the receiver passed to sendDoc. When the package strips type
                // annotations, the stripper sits in front of the watch manager.
                if (pd is StylesheetPackage && ((StylesheetPackage)pd).isStripsTypeAnnotations()) {
                    sender = pd.getConfiguration().getAnnotationStripper(sender);
                }
                // Depends on checkStreamability having set invertedAction for this source.
                watchManager.addWatch(new StreamWatch((Inversion)ms.invertedAction, watchManager, ec), true);

                DocumentFn.sendDoc(href, ms.baseURI, pd, context, ms.location, sender, options);
                return null;

            }
        }
    }
}
