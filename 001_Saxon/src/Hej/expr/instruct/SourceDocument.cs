namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// xsl:source-document: the document at the href is read (here into a tree; streaming is the
    /// extended engine's) and the body is evaluated with its document node as context item.
    /// </summary>
    public class SourceDocument : Instruction
    {
        protected Operand hrefOp;
        protected Operand bodyOp;
        protected ParseOptions parseOptions;
        protected ISet<Accumulator> accumulators;

        public SourceDocument(Expression href, Expression body, ParseOptions options)
        {
            hrefOp = new Operand(this, href, OperandRole.SINGLE_ATOMIC);
            bodyOp = new Operand(this, body, OperandRole.FOCUS_CONTROLLED_ACTION);
            // A null options argument is replaced by defaults, so the export and read code can use
            // parseOptions without a null check.
            parseOptions = options ?? new ParseOptions();
        }

        public override string getExpressionName() => "sourceDoc";

        /// <summary>The name of the element under which the instruction is exported.</summary>
        public virtual string getExportTag() => "sourceDoc";

        /// <summary>Export the href and body with their roles, the validation modes, and the accumulators applied (useAcc).</summary>
        public override void export(trace.ExpressionPresenter @out)
        {
            @out.startElement(getExportTag(), this);
            @out.emitAttribute("validation", parseOptions.getSchemaValidationMode().ToString());
            @out.emitAttribute("dtd", parseOptions.getDTDValidationMode().ToString());
            if (accumulators != null && accumulators.Count > 0)
            {
                // Names are written as EQNames separated by single spaces, for example "Q{u}a
                // Q{u}b".
                @out.emitAttribute("useAcc", string.Join(" ", System.Linq.Enumerable.Select(accumulators, a => a.getAccumulatorName().getEQName())));
            }
            @out.setChildRole("href");
            getHref().export(@out);
            @out.setChildRole("body");
            getBody().export(@out);
            @out.endElement();
        }

        public Expression getHref() => hrefOp.getChildExpression();

        public Expression getBody() => bodyOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(hrefOp, bodyOp);

        public override type.ItemType getItemType() => getBody().getItemType();

        /// <summary>
        /// Without the NO_NODES_NEWLY_CREATED property on the body, new nodes are assumed possible.
        /// </summary>
        public override bool mayCreateNewNodes() => (getBody().getSpecialProperties() & StaticProperty.NO_NODES_NEWLY_CREATED) == 0;

        public virtual void setSpaceStrippingRule(SpaceStrippingRule rule)
        {
            parseOptions = parseOptions.withSpaceStrippingRule(rule);
        }

        /// <summary>The accumulators applicable to the document read (use-accumulators).</summary>
        public void setUsedAccumulators(ISet<Accumulator> accumulators)
        {
            this.accumulators = accumulators;
        }

        public string getStaticBaseURIString() => getRetainedStaticContext()?.getStaticBaseUriString();

        /// <summary>Read the document named by the href, resolved against the static base URI.</summary>
        private NodeInfo readDocument(XPathContext context)
        {
            // A package that strips whitespace from some elements overrides the instruction's own
            // rule; otherwise the instruction's options apply unchanged.
            ParseOptions options = getPackageData() is style.StylesheetPackage sp && sp.getSpaceStrippingRule() != NoElementsSpaceStrippingRule.INSTANCE
                ? parseOptions.withSpaceStrippingRule(sp.getSpaceStrippingRule()) : parseOptions;
            // The href is evaluated in the caller's context, before the body's context exists.
            NodeInfo doc = readDocument(getHref().evaluateAsString(context).ToString(), getStaticBaseURIString(), options, context, getLocation());
            if (context.getController() is XsltController xc)
            {
                // A null set is registered as empty, so the new tree still gets an entry, with no
                // accumulators applicable.
                xc.getAccumulatorManager().setApplicableAccumulators(doc.getTreeInfo(), accumulators ?? new HashSet<Accumulator>());
            }
            return doc;
        }

        /// <summary>Read the document at href (resolved against the base URI) into a new tree.</summary>
        public static NodeInfo readDocument(string href, string baseUri, ParseOptions options, XPathContext context, s9api.Location location)
        {
            string uri = href;
            // The href is resolved only when a base URI is known; when resolution fails it is used
            // as it stands.
            if (baseUri != null && System.Uri.TryCreate(new System.Uri(baseUri), href, out System.Uri resolved))
            {
                uri = resolved.ToString();
            }
            ActiveSource source = context.getConfiguration().resolveSource(new StreamSource(uri), options, context.getConfiguration())
                ?? throw new XPathException("Cannot read the document at " + uri, "FODC0002", location);
            Builder builder = context.getController().makeBuilder();
            builder.setSystemId(uri);
            // A validator is put in the pipeline only for strict, lax or by-type validation;
            // otherwise events go straight to the builder.
            Receiver dest = options.getSchemaValidationMode() is Validation.STRICT or Validation.LAX or Validation.BY_TYPE
                ? context.getConfiguration().addValidatorToPipeline(options, uri, builder) : builder;
            if (options.getSpaceStrippingRule() is SelectedElementsSpaceStrippingRule or AllElementsSpaceStrippingRule)
            {
                // The stripper is placed in front of the validator and builder, so whitespace is
                // stripped before validation and tree building.
                dest = new Stripper(options.getSpaceStrippingRule(), dest);
            }
            // The destination must be opened before delivery and closed after it.
            dest.open();
            source.deliver(dest, options);
            dest.close();
            // The root comes from the builder itself, since dest may be a validator or stripper
            // wrapping it.
            return builder.getCurrentRoot();
        }

        private XPathContext bodyContext(XPathContext context)
        {
            XPathContextMinor c2 = context.newMinorContext();
            // The document is read on every call, so each evaluation of the body reads it anew;
            // its node is the single, current item of a minor context.
            c2.setCurrentIterator(new ManualIterator(readDocument(context)));
            return c2;
        }

        /// <summary>Evaluate the body in push mode against the document read.</summary>
        public virtual void push(Outputter output, XPathContext context)
        {
            getBody().process(output, bodyContext(context));
        }

        public override void process(Outputter output, XPathContext context)
        {
            push(output, context);
        }

        public override SequenceIterator iterate(XPathContext context) => getBody().iterate(bodyContext(context));

        public override Expression copy(RebindingMap rebindings)
        {
            SourceDocument s = new SourceDocument(getHref().copy(rebindings), getBody().copy(rebindings), parseOptions);
            // The accumulator set is shared by reference between original and copy, not
            // duplicated.
            s.accumulators = accumulators;
            ExpressionTool.copyLocationInfo(this, s);
            return s;
        }
    }
}
