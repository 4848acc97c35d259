namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The path operator E1/E2: E2 is evaluated once for each node selected by E1, with that node as
    /// the focus. A node result is delivered in document order without duplicates; a non-node result
    /// in sequence order; a mixture is XPTY0018. Every item of E1 must be a node (XPTY0019).
    /// </summary>
    public class SlashExpression : Expression, ContextSwitchingExpression
    {
        public override string getStreamerName() => "SlashExpression";

        private readonly Operand start;
        private readonly Operand step;
        private ItemType contextItemType;

        public SlashExpression(Expression start, Expression step)
        {
            this.start = new Operand(this, start, OperandRole.FOCUS_CONTROLLING_SELECT);
            this.step = new Operand(this, step, OperandRole.FOCUS_CONTROLLED_ACTION);
            ExpressionTool.copyLocationInfo(start, this);
        }

        /// <summary>Set (by saxon:unindexed) when the optimizer must not replace the expression by an index lookup.</summary>
        internal bool doNotIndex;

        public void disableIndexing()
        {
            doNotIndex = true;
        }

        public override string getExpressionName() => "pathExpression";

        public override IEnumerable<Operand> operands() => operandList(start, step);

        public Expression getSelectExpression() => start.getChildExpression();

        public Expression getActionExpression() => step.getChildExpression();

        public Expression getLhsExpression() => start.getChildExpression();

        public Expression getRhsExpression() => step.getChildExpression();

        public void setStep(Expression step)
        {
            this.step.setChildExpression(step);
        }

        /// <summary>The leftmost step of the path.</summary>
        public Expression getFirstStep() =>
            getSelectExpression() is SlashExpression s ? s.getFirstStep() : getSelectExpression();

        /// <summary>The path without its leftmost step.</summary>
        public Expression getRemainingSteps()
        {
            if (getSelectExpression() is SlashExpression s)
            {
                SlashExpression rest = new SlashExpression(s.getRemainingSteps(), getActionExpression());
                ExpressionTool.copyLocationInfo(this, rest);
                return rest;
            }
            return getActionExpression();
        }

        /// <summary>The rightmost step of the path.</summary>
        public Expression getLastStep() =>
            getActionExpression() is SlashExpression s ? s.getLastStep() : getActionExpression();

        /// <summary>The path without its rightmost step.</summary>
        public Expression getLeadingSteps()
        {
            if (getActionExpression() is SlashExpression s)
            {
                SlashExpression lead = new SlashExpression(getSelectExpression(), s.getLeadingSteps());
                ExpressionTool.copyLocationInfo(this, lead);
                return lead;
            }
            return getSelectExpression();
        }

        /// <summary>
        /// An equivalent path whose first step selects document nodes: this path if it already starts
        /// so, the path prefixed by "/" if it starts from a context item known to be a document node,
        /// otherwise null.
        /// </summary>
        public SlashExpression tryToMakeAbsolute()
        {
            Expression first = getFirstStep();
            if (first.getItemType().getPrimitiveType() == Type.DOCUMENT)
            {
                return this;
            }
            if (contextItemType != null && contextItemType.getPrimitiveType() == Type.DOCUMENT
                && (first.getDependencies() & StaticProperty.DEPENDS_ON_CONTEXT_ITEM) != 0)
            {
                SlashExpression abs = new SlashExpression(new RootExpression(), this);
                ExpressionTool.copyLocationInfo(this, abs);
                return abs;
            }
            return null;
        }

        /// <summary>Checks the operands; a first operand that can never deliver nodes is the static error XPTY0019.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            contextItemType = contextInfo.getItemType();
            typeCheckChildren(visitor, contextInfo);
            if (!getSelectExpression().getItemType().getUType().overlaps(UType.XNODE) && getSelectExpression().getCardinality() != StaticProperty.EMPTY)
            {
                XPathException err = new XPathException("The first operand of '/' must be a node sequence", "XPTY0019", getLocation());
                err.setIsStaticError(true);
                throw err;
            }
            return this;
        }

        /// <summary>
        /// After optimizing the operands, a path ending in a filter may become a key lookup (unless indexing is
        /// disabled), and a single-node start with an axis step becomes a SimpleStepExpression.
        /// </summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            if (!doNotIndex && getLastStep() is FilterExpression && visitor.obtainOptimizer().convertPathExpressionToKey(this, visitor) is Expression key)
            {
                return key;
            }
            if (!(this is SimpleStepExpression) && getActionExpression() is AxisExpression
                && !Cardinality.allowsMany(getSelectExpression().getCardinality()))
            {
                SimpleStepExpression sse = new SimpleStepExpression(getSelectExpression(), getActionExpression());
                ExpressionTool.copyLocationInfo(this, sse);
                return sse;
            }
            return this;
        }

        public override ItemType getItemType() => getActionExpression().getItemType();

        public override UType getStaticUType(UType contextItemType) => getActionExpression().getItemType().getUType();

        protected internal override int computeCardinality() =>
            Cardinality.multiply(getSelectExpression().getCardinality(), getActionExpression().getCardinality());

        protected internal override int computeSpecialProperties()
        {
            int p1 = getSelectExpression().getSpecialProperties();
            int p2 = getActionExpression().getSpecialProperties();
            int p = StaticProperty.ORDERED_NODESET | (p2 & (StaticProperty.NO_NODES_NEWLY_CREATED | StaticProperty.ATTRIBUTE_NS_NODESET));
            if ((p2 & StaticProperty.CONTEXT_DOCUMENT_NODESET) != 0)
            {
                p |= p1 & (StaticProperty.CONTEXT_DOCUMENT_NODESET | StaticProperty.SINGLE_DOCUMENT_NODESET);
            }
            if ((p2 & StaticProperty.SUBTREE_NODESET) != 0)
            {
                p |= p1 & StaticProperty.SUBTREE_NODESET;
            }
            if (!Cardinality.allowsMany(getSelectExpression().getCardinality()))
            {
                p |= p2 & StaticProperty.PEER_NODESET;
            }
            return p;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            XPathContext c = context.newMinorContext();
            c.trackFocus(getSelectExpression().iterate(context));
            Expression action = getActionExpression();
            SequenceIterator result = new ContextMappingIterator(c1 =>
            {
                if (!(c1.getContextItem() is NodeInfo))
                {
                    throw new XPathException("The first operand of '/' must be a node sequence; it contains a "
                        + c1.getContextItem().getGenre().ToString().ToLowerInvariant(), "XPTY0019", c1).withLocation(getLocation());
                }
                return action.iterate(c1);
            }, c);
            return order(result);
        }

        /// <summary>Puts the step results in the order the path operator requires.</summary>
        protected SequenceIterator order(SequenceIterator result)
        {
            Expression action = getActionExpression();
            UType type = action.getItemType().getUType();
            if (!type.overlaps(UType.XNODE))
            {
                return result;
            }
            if (!UType.XNODE.subsumes(type))
            {
                return HomogeneityChecker.check(result, getLocation());
            }
            int p1 = getSelectExpression().getSpecialProperties();
            int p2 = action.getSpecialProperties();
            bool singleStart = !Cardinality.allowsMany(getSelectExpression().getCardinality());
            bool ordered = (p2 & StaticProperty.ORDERED_NODESET) != 0 && (singleStart
                || ((p1 & StaticProperty.ORDERED_NODESET) != 0 && (p1 & StaticProperty.PEER_NODESET) != 0 && (p2 & StaticProperty.SUBTREE_NODESET) != 0));
            return ordered ? result : new DocumentOrderIterator(result, GlobalOrderComparer.getInstance());
        }

        /// <summary>A path E/axis::test as a pattern: the step's pattern qualified by E's pattern on the parent, an ancestor, or (self axes) the node itself.</summary>
        public override pattern.Pattern toPattern(Configuration config, bool is30)
        {
            Expression stepExp = getActionExpression();
            pattern.Pattern upper = getSelectExpression().toPattern(config, is30);
            pattern.Pattern stepPattern = stepExp.toPattern(config, is30);
            int axis = stepExp is AxisExpression a ? a.getAxis() : -1;
            if (axis == AxisInfo.SELF || axis == AxisInfo.DESCENDANT_OR_SELF)
            {
                pattern.Pattern self = new pattern.IntersectPattern(stepPattern, upper);
                return axis == AxisInfo.SELF ? self : new pattern.UnionPattern(self, new pattern.AncestorQualifiedPattern(stepPattern, upper, AxisInfo.ANCESTOR));
            }
            return new pattern.AncestorQualifiedPattern(stepPattern, upper, pattern.PatternMaker.getAxisForPathStep(stepExp));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SlashExpression s2 = new SlashExpression(getSelectExpression().copy(rebindings), getActionExpression().copy(rebindings));
            s2.contextItemType = contextItemType;
            s2.doNotIndex = doNotIndex;
            ExpressionTool.copyLocationInfo(this, s2);
            return s2;
        }

        public override bool Equals(object other) => other is SlashExpression s && s.GetType() == GetType()
            && getSelectExpression().isEqual(s.getSelectExpression()) && getActionExpression().isEqual(s.getActionExpression());

        protected internal override int computeHashCode() => "SlashExpression".GetHashCode() ^ getSelectExpression().GetHashCode() * 7 ^ getActionExpression().GetHashCode();

        public override string toShortString() => getSelectExpression().toShortString() + "/" + getActionExpression().toShortString();

        public override string ToString() => toShortString();
    }
}
