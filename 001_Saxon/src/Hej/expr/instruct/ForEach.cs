namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Evaluates the action once for each item of the select expression, that item being the focus, and
    /// concatenates the results in order: xsl:for-each (where there is no current template rule), and
    /// the simple map operator "!" of XPath.
    /// </summary>
    public class ForEach : Instruction, ContextSwitchingExpression
    {
        protected readonly Operand selectOp;
        protected readonly Operand actionOp;
        protected readonly Operand threadsOp;
        private Operand separatorOp;
        protected bool containsTailCall;

        public ForEach(Expression select, Expression action) : this(select, action, false, null)
        {
        }

        public ForEach(Expression select, Expression action, bool containsTailCall, Expression threads)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            threadsOp = threads == null ? null : new Operand(this, threads, OperandRole.SINGLE_ATOMIC);
            this.containsTailCall = containsTailCall;
        }

        public override string getExpressionName() => "forEach";

        public override string getStreamerName() => "ForEach";

        public Expression getSelect() => selectOp.getChildExpression();

        public Expression getAction() => actionOp.getChildExpression();

        public Expression getSelectExpression() => getSelect();

        public Expression getActionExpression() => getAction();

        /// <summary>The expression giving the number of threads (saxon:threads), or null.</summary>
        public Expression getThreads() => threadsOp?.getChildExpression();

        public Expression getNumberOfThreadsExpression() => getThreads();

        /// <summary>The separator (XSLT 4.0): a text node with its string value is put between the results for successive items. Null if none.</summary>
        public Expression getSeparatorExpression() => separatorOp?.getChildExpression();

        public void setSeparatorExpression(Expression separator)
        {
            separatorOp = separator == null ? null : new Operand(this, separator, OperandRole.SINGLE_ATOMIC);
        }

        /// <summary>The separator as a text node, or null if there is none.</summary>
        private NodeInfo makeSeparator(XPathContext context)
        {
            if (separatorOp == null)
            {
                return null;
            }
            tree.util.Orphan text = new tree.util.Orphan(context.getConfiguration());
            text.setNodeKind(type.Type.TEXT);
            text.setStringValue(getSeparatorExpression().evaluateAsString(context));
            return text;
        }

        private bool instruction = true;

        /// <summary>True for xsl:for-each, false for the XPath simple map operator.</summary>
        public override bool isInstruction() => instruction;

        public void setInstruction(bool inst)
        {
            instruction = inst;
        }

        /// <summary>True if the items are processed in parallel threads; this class processes them in order in one thread.</summary>
        public virtual bool isMultiThreaded(Configuration config) => false;

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("forEach", this);
            getSelect().export(@out);
            getAction().export(@out);
            explainThreads(@out);
            @out.endElement();
        }

        /// <summary>Export the number of threads; a single-threaded for-each has none to export.</summary>
        protected internal virtual void explainThreads(Saxon.Hej.trace.ExpressionPresenter @out)
        {
        }

        /// <summary>True if the action contains a call in tail position.</summary>
        public bool isContainsTailCall() => containsTailCall;

        public override IEnumerable<Operand> operands() => operandSparseList(selectOp, actionOp, threadsOp, separatorOp);

        public override ItemType getItemType() => getAction().getItemType();

        public override bool mayCreateNewNodes() =>
            (getAction().getSpecialProperties() & StaticProperty.NO_NODES_NEWLY_CREATED) == 0;

        protected internal override int computeCardinality()
        {
            int c1 = getSelect().getCardinality();
            int c2 = getAction().getCardinality();
            return Cardinality.multiply(c1, c2);
        }

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        /// <summary>A context for the action: the focus is the items selected, and there is no current template rule.</summary>
        private XPathContextMajor makeContext(XPathContext context)
        {
            XPathContextMajor c2 = context.newContext();
            c2.trackFocus(getSelect().iterate(context));
            c2.setCurrentTemplateRule(null);
            return c2;
        }

        public override void process(Outputter output, XPathContext context)
        {
            NodeInfo separator = makeSeparator(context);
            XPathContextMajor c2 = makeContext(context);
            FocusIterator iter = c2.getCurrentIterator();
            Expression action = getAction();
            while (iter.next() != null)
            {
                if (separator != null && iter.position() > 1)
                {
                    output.append(separator, getLocation(), ReceiverOption.ALL_NAMESPACES);
                }
                action.process(output, c2);
            }
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            XPathContextMajor c2 = makeContext(context);
            while (c2.getCurrentIterator().next() != null)
            {
                collectUpdates(getAction(), c2, pul);
            }
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            NodeInfo separator = makeSeparator(context);
            XPathContextMajor c2 = makeContext(context);
            Expression action = getAction();
            FocusIterator focus = c2.getCurrentIterator();
            return new MappingIterator(focus, new SequenceMapper.Lambda(item =>
                separator != null && focus.position() > 1 ? new tree.iter.PrependIterator(separator, action.iterate(c2)) : action.iterate(c2)));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ForEach f = new ForEach(getSelect().copy(rebindings), getAction().copy(rebindings), containsTailCall, getThreads()?.copy(rebindings));
            f.instruction = instruction;
            f.setSeparatorExpression(getSeparatorExpression()?.copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }
    }
}
