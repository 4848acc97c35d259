namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:param of a template or xsl:iterate: when evaluated, it binds its slot of the stack
    /// frame to the value the caller supplied, checked against the required type, or else to
    /// the value of its default expression. It produces no output.
    /// </summary>
    public class LocalParam : Instruction, LocalBinding
    {
        private Operand selectOp;
        private StructuredQName variableQName;
        private SequenceType requiredType;
        /// <summary>
        /// -999 marks a slot not yet allocated. evaluateVariable and process are meaningful only
        /// after setSlotNumber.
        /// </summary>
        private int slotNumber = -999;
        private bool tunnel;
        private bool required;
        private bool indexed;

        public override string getExpressionName() => "param";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", variableQName);
            @out.emitAttribute("slot", slotNumber.ToString());
            @out.emitAttribute("as", getRequiredType().toExportString());
            // "t" means tunnel and "r" means required. The indexed flag is neither exported nor
            // carried over by copy.
            @out.emitAttribute("flags", (tunnel ? "t" : "") + (required ? "r" : ""));
            getSelectExpression()?.export(@out);
            @out.endElement();
        }

        public StructuredQName getVariableQName() => variableQName;

        public void setVariableQName(StructuredQName name)
        {
            variableQName = name;
        }

        /// <summary>
        /// A null required type reads as item()* here, but process then skips conversion of the
        /// supplied value.
        /// </summary>
        public SequenceType getRequiredType() => requiredType ?? SequenceType.ANY_SEQUENCE;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        /// <summary>The expression giving the default value, or null.</summary>
        public Expression getSelectExpression() => selectOp?.getChildExpression();

        public void setSelectExpression(Expression select)
        {
            selectOp = select == null ? null : new Operand(this, select, OperandRole.NAVIGATE);
        }

        public bool isTunnelParam() => tunnel;

        public void setTunnel(bool tunnel)
        {
            this.tunnel = tunnel;
        }

        public bool isRequiredParam() => required;

        public void setRequiredParam(bool required)
        {
            this.required = required;
        }

        public int getLocalSlotNumber() => slotNumber;

        public void setSlotNumber(int slot)
        {
            slotNumber = slot;
        }

        public bool isGlobal() => false;

        public bool isAssignable() => false;

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public bool isIndexedVariable() => indexed;

        /// <summary>
        /// Reads the slot directly, so the value is present only once process has bound it in this
        /// frame.
        /// </summary>
        public Sequence evaluateVariable(XPathContext context) => context.evaluateLocalVariable(slotNumber);

        public override IEnumerable<Operand> operands() => selectOp == null ? operandList() : operandList(selectOp);

        /// <summary>
        /// A parameter produces no output, which ErrorType and EMPTY cardinality tell the type
        /// checker.
        /// </summary>
        public override ItemType getItemType() => ErrorType.getInstance();

        protected internal override int computeCardinality() => StaticProperty.EMPTY;

        public override void process(Outputter output, XPathContext context)
        {
            // The status tells whether the caller supplied a value. When it did, the slot already
            // holds it, and the conversion below reads it back. Any other status leaves the slot
            // as set.
            int status = context.useLocalParameter(variableQName, slotNumber, tunnel);
            if (status == ParameterSet.NOT_SUPPLIED)
            {
                if (required)
                {
                    throw new XPathException("No value supplied for required parameter $" + variableQName.getDisplayName(), "XTDE0700", getLocation());
                }
                Expression select = getSelectExpression();
                // The default is evaluated eagerly in the called context. With no select, the
                // value is the empty sequence.
                context.setLocalVariable(slotNumber, select == null ? EmptySequence.getInstance() : ExpressionTool.eagerEvaluate(select, context));
            }
            else if (status == ParameterSet.SUPPLIED && requiredType != null)
            {
                // The supplied value goes into a one-entry GlobalParameterSet to reuse its
                // conversion, with function conversion rules applied (true).
                GlobalParameterSet supplied = new GlobalParameterSet();
                supplied.put(variableQName, context.evaluateLocalVariable(slotNumber).materialize());
                try
                {
                    context.setLocalVariable(slotNumber, supplied.convertParameterValue(variableQName, requiredType, true, context));
                }
                catch (XPathException e)
                {
                    // Conversion errors get this parameter's location.
                    throw e.maybeWithLocation(getLocation());
                }
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            LocalParam p = new LocalParam();
            p.variableQName = variableQName;
            p.requiredType = requiredType;
            p.setSelectExpression(getSelectExpression()?.copy(rebindings));
            p.slotNumber = slotNumber;
            p.tunnel = tunnel;
            p.required = required;
            // Registered in rebindings, so references copied after this point bind to the copy,
            // not to this parameter.
            rebindings.put(this, p);
            ExpressionTool.copyLocationInfo(this, p);
            return p;
        }
    }
}
