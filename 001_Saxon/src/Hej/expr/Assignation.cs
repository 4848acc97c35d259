namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The common base of the expressions that bind a range variable (let, for, some, every): the
    /// variable's name, declared type and stack-frame slot, the sequence it is bound to, and the
    /// action evaluated with the variable in scope.
    /// </summary>
    public abstract class Assignation : Expression, LocalBinding
    {
        /// <summary>The slot number of a variable not yet given a slot.</summary>
        private const int UNALLOCATED = -999;

        private readonly Operand sequenceOp;
        private readonly Operand actionOp;
        private int slotNumber = UNALLOCATED;
        private StructuredQName variableName;
        private SequenceType requiredType;
        private bool indexedVariable;
        private List<VariableReference> references;

        /// <summary>The role of an action evaluated once for each item of the sequence.</summary>
        protected static readonly OperandRole REPEATED_ACTION = new OperandRole(OperandRole.HIGHER_ORDER, OperandUsage.TRANSMISSION);

        protected Assignation(OperandRole actionRole)
        {
            sequenceOp = new Operand(this, null, OperandRole.NAVIGATE);
            actionOp = new Operand(this, null, actionRole);
        }

        public override IEnumerable<Operand> operands() => operandList(sequenceOp, actionOp);

        public Operand getSequenceOp() => sequenceOp;

        public Operand getActionOp() => actionOp;

        public Expression getSequence() => sequenceOp.getChildExpression();

        public void setSequence(Expression sequence)
        {
            sequenceOp.setChildExpression(sequence);
        }

        public Expression getAction() => actionOp.getChildExpression();

        public void setAction(Expression action)
        {
            actionOp.setChildExpression(action);
        }

        public StructuredQName getVariableQName() => variableName;

        /// <summary>Export as an element naming the variable and its slot, holding the operands in order.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("var", variableName);
            @out.emitAttribute("slot", slotNumber.ToString());
            foreach (Operand o in operands())
            {
                o.getChildExpression().export(@out);
            }
            @out.endElement();
        }

        public void setVariableQName(StructuredQName name)
        {
            variableName = name;
        }

        /// <summary>The variable name for display: a lexical QName.</summary>
        public string getVariableName() => variableName.getDisplayName();

        public virtual SequenceType getRequiredType() => requiredType ?? SequenceType.ANY_SEQUENCE;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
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
            indexedVariable = true;
        }

        public bool isIndexedVariable() => indexedVariable;

        /// <summary>The value of the variable: what the current stack frame holds in its slot.</summary>
        public virtual Sequence evaluateVariable(XPathContext context) => context.evaluateLocalVariable(slotNumber);

        /// <summary>
        /// Find again the references to this variable within the action, noting for each whether
        /// it is evaluated repeatedly for one binding of the variable. The list is kept once built,
        /// unless <paramref name="force"/> asks for it to be built anew.
        /// </summary>
        public void rebuildReferenceList(bool force)
        {
            if (references != null && !force)
            {
                return;
            }
            List<VariableReference> list = new List<VariableReference>();
            ExpressionTool.processExpressionTree(getAction(), list, (e, r) =>
            {
                if (e is VariableReference v && ReferenceEquals(v.getBinding(), this))
                {
                    v.setInLoop(ExpressionTool.isLoopingReference(v, this));
                    list.Add(v);
                }
                return false;
            });
            references = list;
        }

        /// <summary>Type-check the bound sequence against the declared type of the variable, then the action.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            sequenceOp.typeCheck(visitor, contextInfo);
            if (requiredType != null)
            {
                StructuredQName name = variableName;
                SequenceType req = actionOp.isEvaluatedRepeatedly() ? SequenceType.zeroOrMore(requiredType.getPrimaryType()) : requiredType;
                setSequence(new TypeChecker().staticTypeCheck(getSequence(), req,
                    () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, name.getDisplayName(), 0), visitor));
            }
            actionOp.typeCheck(visitor, contextInfo);
            return this;
        }

        /// <summary>
        /// Optimize the operands; when optimizing for streaming, an action independent of the focus lets the optimizer
        /// rewrite the expression (null or the expression itself: no rewrite), the rewrite then being checked and optimized.
        /// </summary>
        protected Expression optimizeWithStreamingRewrite(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, System.Func<Optimizer, Expression> rewrite)
        {
            optimizeChildren(visitor, contextInfo);
            Expression e = visitor.isOptimizeForStreaming() && !ExpressionTool.dependsOnFocus(getAction()) ? rewrite(visitor.obtainOptimizer()) ?? this : this;
            if (e == this)
            {
                return this;
            }
            ExpressionTool.copyLocationInfo(this, e);
            return e.typeCheck(visitor, contextInfo).optimize(visitor, contextInfo);
        }

        /// <summary>Copy the name, type and sequence to a new binding, then the action with references rebound to it.</summary>
        protected void copyTo(Assignation copy, RebindingMap rebindings)
        {
            copy.variableName = variableName;
            copy.requiredType = requiredType;
            copy.slotNumber = slotNumber;
            copy.setSequence(getSequence().copy(rebindings));
            rebindings.put(this, copy);
            copy.setAction(getAction().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
        }

        protected internal override int computeSpecialProperties() => getAction().getSpecialProperties();

        public override string toShortString() => getExpressionName() + " $" + variableName.getDisplayName() + " ...";
    }
}
