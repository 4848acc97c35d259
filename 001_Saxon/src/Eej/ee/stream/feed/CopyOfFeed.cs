/*
 * Runs a streamed copy-of. getWatch builds a Trigger for the selection pattern, and for each
 * matched parent node, makePendingItem creates a PendingCopyAction whose gatherer receives that
 * node's events. A copy goes straight to the next outputter when nothing is queued ahead of it and
 * the result feed can take events; otherwise it is built as a TinyTree that deliver returns later.
 * The gatherer can drop unused namespaces and run schema validation, and the first validation
 * error is kept so that deliver and close can rethrow it. Items that are already grounded, such as
 * attributes, go through processGroundedItem instead.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream.feed;

public class CopyOfFeed : AbsorptionFeed
{
    /// <summary>
    /// Supplies the accumulator watches and the current depth that AccumulatorCopier reads while a
    /// copy is built.
    /// </summary>
    private readonly WatchManager watchManager;

    /// <summary>
    /// When false, each copied element keeps only the namespaces used by its own name and its
    /// attributes.
    /// </summary>
    private bool copyNamespaces = true;

    /// <summary>
    /// When true, built copies are wrapped in an AccumulatorCopier so that streamed accumulator
    /// values stay attached to the copied nodes.
    /// </summary>
    private bool copyAccumulators = true;

    private Schema schema;

    /// <summary>
    /// PRESERVE together with a null type means no validation. Any other mode, or any non-null
    /// type, turns validation on in both getGatherer and processGroundedItem.
    /// </summary>
    private int validation = Validation.PRESERVE;
    private SchemaType type;

    /// <summary>
    /// Set by FirstErrorReporter from the first non-warning error, so that close and deliver can
    /// throw that error instead of a generic message.
    /// </summary>
    private XPathException validationError;

    /// <summary>
    /// The returned Trigger matches nodes against the selection pattern and hands each match to a
    /// new CopyOfFeed that appends its copies to result.
    /// </summary>
    public static Trigger getWatch(ItemFeed result, Pattern selection, WatchManager wm, XPathContext context)
    {
        CopyOfFeed feed = new CopyOfFeed(wm, result, context);
        Trigger watch = new Trigger(selection, feed, context);
        watch.setPipelineConfiguration(wm.getPipelineConfiguration());
        return watch;
    }


    /// <summary>
    /// Construct a copy-of feed
    /// </summary>
    /// <param name="watchManager">the watch manager</param>
    /// <param name="result">the next feed to which the selected items are to be appended</param>
    /// <param name="context">Saxon dynamic context</param>
    public CopyOfFeed(WatchManager watchManager, ItemFeed result, XPathContext context) : base(result, context)
    {
        this.watchManager = watchManager;

        // The proxy writes to the result feed through a StreamingSequenceWriter; dynamicError
        // replaces it with a Sink.
        Receiver destination = new StreamingSequenceWriter(getPipelineConfiguration(), result);
        proxy = new ComplexContentOutputter(destination);
    }

    private ComplexContentOutputter proxy;

    public override void close()
    {
        // A failure recorded during gathering surfaces here, with the stored validation error
        // preferred over the generic message, before the base class completes the close.
        if (hasFailed())
        {
            if (validationError != null)
            {
                dynamicError(validationError);
            }
            else
            {
                dynamicError(new XPathException("Streamed copy-of has failed. A validation error, perhaps?)"));
            }
        }

        base.close();
    }

    public void setCopyNamespaces(bool copy)
    {
        copyNamespaces = copy;
    }

    public void setCopyAccumulators(bool copy)
    {
        copyAccumulators = copy;
    }

    /// <summary>
    /// When validation is enabled, schema must be non-null, because getGatherer and
    /// processGroundedItem call it without a null check.
    /// </summary>
    public void setValidationOptions(Schema schema, int validation, SchemaType type)
    {
        this.schema = schema;
        this.validation = validation;
        this.type = type;
    }

    /// <summary>
    /// Each selected parent node gets its own pending action, tagged with sequenceNr.
    /// </summary>
    protected internal override PendingItem makePendingItem(int sequenceNr, FleetingParentNode node)
    {
        return new PendingCopyAction(this, sequenceNr, node);

    }

    /// <summary>
    /// A pending item to be copied. We copy the item while we read further
    /// input, then we attach the completed tree to the output
    /// sequence.
    /// </summary>

    private class PendingCopyAction : PendingItem
    {
        /// <summary>
        /// Null when events stream directly downstream, and reset to null once deliver has returned
        /// the tree.
        /// </summary>
        private TinyBuilder builder;

        private Receiver destination;
        
        /// <summary>
        /// Its node kind decides between a document validator and an element validator in
        /// getGatherer.
        /// </summary>
        private readonly FleetingParentNode rootOfCopy;

        public readonly CopyOfFeed feed;

        public PendingCopyAction(CopyOfFeed feed, int sequence, FleetingParentNode node) : base(sequence)
        {

            this.feed = feed;
            rootOfCopy = node;
            PipelineConfiguration pipe = feed.getPipelineConfiguration();

            // Streaming straight through is chosen only when no earlier results are still waiting
            // and the result feed is a DecomposingFeed or ComplexNodeEventFeed. Any other case is
            // buffered so that output order is kept.
            if (feed.valuesReadyToBeOutput.Count == 0 &&
                (feed.getResultFeed() is DecomposingFeed || feed.getResultFeed() is ComplexNodeEventFeed))
            {

                Outputter rec0 = feed.getNextOutputter();
                // The wrapper ignores open and close, so this copy cannot open or close the shared
                // downstream outputter.
                destination = new NonClosingOutputter(this, rec0);
            }
            else
            {
                builder = new TinyBuilder(pipe);
                builder.setStatistics(pipe.getConfiguration().getTreeStatistics().TEMPORARY_TREE_STATISTICS);
                destination = builder;
                if (feed.copyAccumulators)
                {
                    // The builder serves both as the next receiver and as the source of
                    // completed-node numbers for the recorded accumulator values.
                    destination = new AccumulatorCopier(feed.watchManager, builder, builder);
                }
            }
        }

        /// <summary>
        /// Builds the receiver chain for one copy. Events pass through the catching receiver and
        /// the validator (when validating), then the namespace reducer (when not copying
        /// namespaces), and finally reach the destination.
        /// </summary>
        public override Receiver getGatherer()
        {
            Receiver target = destination;

            if (!feed.copyNamespaces)
            {
                // Wrapped before the validator is added, so validation still sees the full
                // namespace maps and only the stored output is reduced.
                target = new NamespaceReducingReceiver(this, target);
            }

            if (feed.validation != Validation.PRESERVE || feed.type != null)
            {
                ParseOptions options = new ParseOptions().withSchemaValidationMode(feed.validation)
                    .withTopLevelType(feed.type);

                Schema schema = feed.schema;
                Location loc = feed.getExpression() != null
                    ? feed.getExpression().getLocation()
                    : Loc.NONE;
                // A document root is validated as a whole document. Any other root is validated as
                // a top-level element with the root's own name.
                if (rootOfCopy.getNodeKind() == Type.DOCUMENT)
                {
                    target = new ComplexContentOutputter(schema.getDocumentValidator(target,
                        rootOfCopy.getBaseURI(), options, loc));
                }
                else
                {
                    options = options.withTopLevelElement(NameOfNode.makeName(rootOfCopy).getStructuredQName());
                    try
                    {
                        target = new ComplexContentOutputter(schema.getElementValidator(target, options, loc));
                    }
                    catch (XPathException e)
                    {
                        // The error is reported on the feed, and null tells the caller that no
                        // gatherer is available for this node.
                        feed.dynamicError(e);
                        return null;
                    }
                }

                // A copied configuration is used, so the first-error reporter affects only this
                // copy's validation pipeline and not the shared one.
                PipelineConfiguration pipe2 = new PipelineConfiguration(feed.getPipelineConfiguration());
                pipe2.setErrorReporter(new FirstErrorReporter(this));

                target.setPipelineConfiguration(pipe2);
                // The CatchingReceiver routes exceptions raised by the validator to the same
                // reporter, so they also end up in validationError.
                target = new CatchingReceiver(target, pipe2.getErrorReporter());
            }

            return target;
        }

        /// <summary>
        /// Returns the finished tree in buffered mode, or an empty sequence in streaming mode,
        /// where the events have already gone downstream.
        /// </summary>
        public override Sequence deliver()
        {
            if (feed.hasFailed())
            {
                if (feed.validationError != null)
                {
                    throw feed.validationError;
                }

                throw new XPathException("Streamed copy-of has failed. Perhaps a validation error?");
            }
            else
            {
                if (builder != null)
                {
                    builder.close();
                    NodeInfo root = builder.getCurrentRoot();
                    // Clearing the builder means that a second call returns the empty sequence
                    // instead of the same tree again.
                    builder = null;
                    return root;
                }
                else
                {
                    return EmptySequence.INSTANCE;
                }
            }
        }

        public override void rollback()
        {
            // no action
        }

        /// <summary>
        /// Lets a streamed copy write into an outputter that stays open for the items that follow
        /// it.
        /// </summary>
        private class NonClosingOutputter : ProxyOutputter
        {
            private readonly PendingCopyAction outerInstance;

            public NonClosingOutputter(PendingCopyAction outerInstance, Outputter next) : base(next)
            {
                this.outerInstance = outerInstance;
            }

            public override void open()
            {
            }

            public override void close()
            {
            }
        }

        /// <summary>
        /// Rebuilds each element's namespace map from the prefixes it actually uses. For example,
        /// element p:a with attribute q:b and in-scope prefixes p, q and r keeps only p and q.
        /// Names with an empty namespace URI add nothing.
        /// </summary>
        private class NamespaceReducingReceiver : ProxyReceiver
        {
            private readonly PendingCopyAction outerInstance;

            public NamespaceReducingReceiver(PendingCopyAction outerInstance, Receiver next) : base(next)
            {
                this.outerInstance = outerInstance;
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                NamespaceMap namespaces, Location location, int properties)
            {
                NamespaceMap map2 = NamespaceMap.emptyMap();
                if (!elemName.getNamespaceUri().isEmpty())
                {
                    map2 = map2.put(elemName.getPrefix(), elemName.getNamespaceUri());
                }

                foreach (AttributeInfo att in attributes)
                {
                    NodeName n = att.getNodeName();
                    if (!n.getNamespaceUri().isEmpty())
                    {
                        map2 = map2.put(n.getPrefix(), n.getNamespaceUri());
                    }
                }

                base.startElement(elemName, type, attributes, map2, location, properties);
            }
        }

        /// <summary>
        /// Records only the first non-warning error and reports it once on the feed. Warnings and
        /// later errors are dropped.
        /// </summary>
        private class FirstErrorReporter : ErrorReporter
        {
            private readonly PendingCopyAction outerInstance;

            private int errorCount;

            public FirstErrorReporter(PendingCopyAction outerInstance)
            {
                this.outerInstance = outerInstance;
                errorCount = 0;
            }

            public void report(XmlProcessingError error)
            {
                if (!error.isWarning())
                {
                    // The post-increment makes this true only on the first error: it compares 0
                    // and then leaves errorCount at 1.
                    if (errorCount++ == 0)
                    {
                        outerInstance.feed.validationError = XPathException.fromXmlProcessingError(error);
                        try
                        {
                            outerInstance.feed.dynamicError(outerInstance.feed.validationError);
                        }
                        catch (XPathException ignored)
                        {
                            // maybe trying to report the error to System.err. Ignore it since we have now reported
                            // it properly.
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handle attribute nodes
    /// </summary>
    /// <param name="item">the item to be copied (possibly an attribute node)</param>
    /// <returns>a copy of the item, with any validation applied</returns>
    protected internal override Sequence processGroundedItem(Item item)
    {
        Location loc = Loc.NONE;
        if (item is NodeInfo info)
        {
            int nodeKind = info.getNodeKind();
            if (nodeKind == Type.ATTRIBUTE)
            {
                // An attribute cannot be streamed as events, so it is rebuilt as a parentless node
                // with the same kind, name, string value and annotation.
                Orphan attCopy = new Orphan(getContext().getConfiguration());
                attCopy.setNodeKind((short)info.getNodeKind());
                attCopy.setNodeName(NameOfNode.makeName(info));
                attCopy.setStringValue(item.getUnicodeStringValue());
                attCopy.setTypeAnnotation(info.getSchemaType());
                if (validation != Validation.PRESERVE || type != null)
                {
                    // An attribute can only be given a simple type; a complex requested type
                    // raises XTTE1535.
                    if (type != null && !type.isSimpleType())
                    {
                        throw new XPathException(
                            "When copying an attribute with schema validation, the requested type must not be a complex type",
                            "XTTE1535", getExpression().getLocation());
                    }

                    // The annotation returned by validation replaces the one copied from the
                    // source attribute.
                    SchemaType t2 = CopyOf.validateAttribute(schema, info, (SimpleType)type, validation, getContext());
                    attCopy.setTypeAnnotation(t2);
                }

                return attCopy;
            }

            if (nodeKind == Type.ELEMENT || nodeKind == Type.DOCUMENT)
            {
                if (!copyNamespaces)
                {
                    // copy nodes without their namespaces
                    SequenceCollector seq = new SequenceCollector(getPipelineConfiguration());
                    // A copy option of 0 copies neither namespaces nor type annotations. The
                    // collector's first item is the copied root.
                    info.copy(seq, 0, loc);
                    return seq.getFirstItem();
                }

                if (validation != Validation.PRESERVE || type != null)
                {
                    ParseOptions options = new ParseOptions().withSchemaValidationMode(validation)
                        .withTopLevelType(type);
                    SequenceCollector seq = new SequenceCollector(getPipelineConfiguration());
                    Receiver validator;
                    if (nodeKind == Type.DOCUMENT)
                    {
                        validator = schema.getDocumentValidator(seq, info.getBaseURI(), options, loc);
                    }
                    else
                    {
                        options = options.withTopLevelElement(NameOfNode.makeName(info).getStructuredQName());
                        validator = schema.getElementValidator(seq, options, loc);
                    }

                    // TYPE_ANNOTATIONS passes the source annotations to the validator, which
                    // delivers the validated copy to the collector.
                    info.copy(validator, CopyOptions.TYPE_ANNOTATIONS, loc);
                    return seq.getFirstItem();
                }
            }
        }

        // Nodes of other kinds, atomic values, and elements or documents that need no namespace
        // stripping or validation pass through unchanged.
        return item;
    }

    
    /// <summary>
    /// Report a dynamic error; any further output is discarded
    /// </summary>
    /// <param name="error">the error to be reported</param>
    public override void dynamicError(XPathException error)
    {
        base.dynamicError(error);
        // Later output written to the proxy goes to a Sink and is discarded.
        proxy = new ComplexContentOutputter(
            new Sink(getPipelineConfiguration()));
    }

    /// <summary>
    /// The event methods below send each event straight to the next outputter with no copying or
    /// validation at this level.
    /// </summary>
    public override void startDocument(int properties)
    {
        getNextOutputter().startDocument(properties);
    }

    public override void endDocument()
    {
        getNextOutputter().endDocument();
    }

    public override void setUnparsedEntity(string name, string systemID, string publicID)
    {
        getNextOutputter().setUnparsedEntity(name, systemID, publicID);
    }

    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
    {
        getNextOutputter().startElement(elemName, typeCode, location, properties);
    }

    public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
    {
        getNextOutputter().@namespace(prefix, namespaceUri, properties);
    }

    public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location,
        int properties)
    {
        getNextOutputter().attribute(attName, typeCode, value, location, properties);
    }

    public override void startContent()
    {
        getNextOutputter().startContent();
    }

    public override void endElement()
    {
        getNextOutputter().endElement();
    }

    public override void characters(UnicodeString chars, Location location, int properties)
    {
        getNextOutputter().characters(chars, location, properties);
    }

    public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
    {
        getNextOutputter().processingInstruction(name, data, location, properties);
    }

    public override void comment(UnicodeString content, Location location, int properties)
    {
        getNextOutputter().comment(content, location, properties);
    }

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
        NamespaceMap namespaces, Location location, int properties)
    {
        ((Receiver)getNextOutputter()).startElement(elemName, type, attributes, namespaces, location, properties);
    }

    /// <summary>
    /// Class to intercept calls to the Outputter for the nodes being copied,
    /// and copy the corresponding accumulator data. This will be the pre-descent
    /// data for startElement calls, and post-descent data from endElement calls
    /// </summary>

    public class AccumulatorCopier : ProxyReceiver
    {
        /// <summary>
        /// Records, for each element completed in the built tree, the pre-descent and post-descent
        /// value of every streamed accumulator, and registers them on the new tree when it is
        /// closed.
        /// </summary>
        private readonly WatchManager watchManager;

        private readonly TinyBuilder builder;

        /// <summary>
        /// After each endElement this is one less than the watch manager's depth recorded at the
        /// matching startElement. For example, an element started at depth 3 is looked up at depth
        /// 2.
        /// </summary>
        internal int depth;

        /// <summary>
        /// One data store per accumulator known to the multi-accumulator watch at construction.
        /// </summary>
        private readonly IDictionary<Accumulator, CopiedAccumulatorData> dataMap =
            new Dictionary<Accumulator, CopiedAccumulatorData>();

        public AccumulatorCopier(WatchManager watchManager, Receiver next, TinyBuilder builder) : base(next)
        {
            this.builder = builder;
            this.watchManager = watchManager;
            MultiAccumulatorWatch watch = watchManager.getMultiAccumulatorWatch();
            if (watch != null)
            {
                foreach (AccumulatorWatch acw in watch.getAccumulatorMap().Values)
                {
                    MapUtils.Put(dataMap, acw.getAccumulator(), new CopiedAccumulatorData(acw.getAccumulator()));
                }
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
            NamespaceMap namespaces, Location location, int properties)
        {
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            // Read after forwarding, so the watch manager has already counted the new element.
            depth = watchManager.getDepth(); // after the element has been notified
        }

        public override void endElement()
        {
            base.endElement();
            depth--;
            // The element just closed is the builder's last completed element, and its node number
            // keys the stored values.
            TinyNodeImpl completed = builder.getLastCompletedElement();
            MultiAccumulatorWatch watch = watchManager.getMultiAccumulatorWatch();
            if (watch != null)
            {
                foreach (AccumulatorWatch acw in watch.getAccumulatorMap().Values)
                {
                    Accumulator acc = acw.getAccumulator();
                    // The pre-descent value is taken at the element's own level, and the
                    // post-descent value is the one current now.
                    MapUtils.Get(dataMap, acc)
                        .addValues(completed, acw.getPreDescentValueAtDepth(depth), acw.getPostDescentValue(null));
                }
            }
        }

        /// <summary>
        /// Values are attached only under an XSLT controller, which owns the accumulator manager
        /// for the new tree; other controllers get nothing registered.
        /// </summary>
        public override void close()
        {
            Controller controller = watchManager.getPipelineConfiguration().getController();
            if (controller is XsltController)
            {
                AccumulatorManager destManager = ((XsltController)controller).getAccumulatorManager();
                TreeInfo newTree = builder.getTree();
                MultiAccumulatorWatch watch = watchManager.getMultiAccumulatorWatch();
                if (watch != null)
                {
                    foreach (Accumulator acc in MapUtils.KeySet(watch.getAccumulatorMap()))
                    {
                        destManager.addAccumulatorData(newTree, acc, MapUtils.Get(dataMap, acc));
                    }
                }

                foreach (CopiedAccumulatorData acd in dataMap.Values)
                {
                    destManager.addAccumulatorData(newTree, acd.getAccumulator(), acd);
                }
            }
        }
    }

    /// <summary>
    /// Storage for accumulator data about nodes that are being copied
    /// </summary>

    private class CopiedAccumulatorData : IAccumulatorData
    {
        private readonly Accumulator accumulator;

        /// <summary>
        /// Keyed by tiny-tree node number, so lookups work only for nodes of the tree this data was
        /// recorded for.
        /// </summary>
        private readonly IntHashMap<Sequence> preDescentValues = new IntHashMap<Sequence>();

        private readonly IntHashMap<Sequence> postDescentValues = new IntHashMap<Sequence>();

        public CopiedAccumulatorData(Accumulator acc)
        {
            accumulator = acc;
        }

        public void addValues(
            TinyNodeImpl node, Sequence preDescent, Sequence postDescent)
        {
            preDescentValues.put(node.getNodeNumber(), preDescent);
            postDescentValues.put(node.getNodeNumber(), postDescent);
        }

        public Accumulator getAccumulator()
        {
            return accumulator;
        }

        public Sequence getValue(NodeInfo node, bool postDescent)
        {
            // The cast requires node to be a TinyNodeImpl; nodes that were never recorded give no
            // stored value.
            int nr = ((TinyNodeImpl)node).getNodeNumber();
            return postDescent ? postDescentValues.get(nr) : preDescentValues.get(nr);
        }
    }
}
