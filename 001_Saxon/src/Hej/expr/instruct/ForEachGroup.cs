namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:for-each-group: the items selected are divided into groups (group-by, group-adjacent,
    /// group-starting-with or group-ending-with), and the action is evaluated once per group, with
    /// the group's first item as context item and the group as current-group().
    /// </summary>
    public class ForEachGroup : Instruction, ContextSwitchingExpression
    {
        public const int GROUP_BY = 0;
        public const int GROUP_ADJACENT = 1;
        public const int GROUP_STARTING = 2;
        public const int GROUP_ENDING = 3;

        private readonly Operand selectOp;
        private readonly Operand actionOp;
        private readonly Operand keyOp;
        private readonly Operand collationOp;
        private readonly int algorithm;
        private readonly StringCollator collator;
        private bool composite;
        private bool inFork;
        private Operand sortKeysOp;

        /// <summary>
        /// A grouping of the items selected; key is the grouping key expression (group-by,
        /// group-adjacent) or the pattern (group-starting-with, group-ending-with). The collation
        /// is either known statically or given by an expression evaluated at run time.
        /// </summary>
        public ForEachGroup(Expression select, Expression action, int algorithm, Expression key, StringCollator collator, Expression collationNameExpression)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            keyOp = new Operand(this, key, OperandRole.FOCUS_CONTROLLED_ACTION);
            collationOp = collationNameExpression == null ? null : new Operand(this, collationNameExpression, OperandRole.SINGLE_ATOMIC);
            this.algorithm = algorithm;
            this.collator = collator;
            fixupGroupReferences(this, action, false);
        }

        /// <summary>Tie the current-group() calls in an expression of the action to this instruction (not those in the action of a nested grouping), noting those evaluated repeatedly.</summary>
        private static void fixupGroupReferences(ForEachGroup fe, Expression exp, bool repeated)
        {
            if (exp is CurrentGroupCall call)
            {
                call.setControllingInstruction(fe, repeated);
            }
            foreach (Operand o in exp.operands())
            {
                if (!(exp is ForEachGroup) || o.getChildExpression() == ((ForEachGroup)exp).getSelectExpression())
                {
                    fixupGroupReferences(fe, o.getChildExpression(), repeated || o.isHigherOrder());
                }
            }
        }

        public override string getExpressionName() => "forEachGroup";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("algorithm", algorithm.ToString()), ("coll", collator?.getCollationURI()), ("flags", composite ? "c" : "")}, ("select", getSelectExpression()), ("action", getActionExpression()), ("key", getGroupingKey()), ("collation", collationOp?.getChildExpression()), ("sortKeys", sortKeysOp?.getChildExpression()));

        public override string getStreamerName() => "ForEachGroup";

        public Expression getSelectExpression() => selectOp.getChildExpression();

        public Expression getActionExpression() => actionOp.getChildExpression();

        /// <summary>The grouping key expression, or the pattern of group-starting-with or group-ending-with.</summary>
        public Expression getGroupingKey() => keyOp.getChildExpression();

        public int getAlgorithm() => algorithm;

        /// <summary>The collation for comparing keys, if known statically.</summary>
        public StringCollator getCollation() => collator;

        public bool isComposite() => composite;

        public void setComposite(bool composite)
        {
            this.composite = composite;
        }

        /// <summary>True if the instruction is a prong of xsl:fork (which lets a streamed group-by through).</summary>
        public bool isInFork() => inFork;

        public void setInFork(bool inFork)
        {
            this.inFork = inFork;
        }

        /// <summary>The xsl:sort keys by which the groups are processed, or null for the order of first appearance.</summary>
        public SortKeyDefinitionList getSortKeyDefinitions() => (SortKeyDefinitionList)sortKeysOp?.getChildExpression();

        public void setSortKeyDefinitions(SortKeyDefinitionList sortKeys)
        {
            sortKeysOp = sortKeys == null ? null : new Operand(this, sortKeys, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public override IEnumerable<Operand> operands() => operandSparseList(selectOp, actionOp, keyOp, collationOp, sortKeysOp);

        public override ItemType getItemType() => getActionExpression().getItemType();

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override bool mayCreateNewNodes() =>
            (getActionExpression().getSpecialProperties() & StaticProperty.NO_NODES_NEWLY_CREATED) == 0;

        /// <summary>An iterator over the groups of the items selected.</summary>
        public GroupIterator getGroupIterator(XPathContext context) => getGroupIterator(c => getSelectExpression().iterate(c), context);

        /// <summary>The groups of the population that the given evaluator delivers.</summary>
        public GroupIterator getGroupIterator(elab.PullEvaluator select, XPathContext context)
        {
            StringCollator coll = collator;
            if (collationOp != null)
            {
                string name = collationOp.getChildExpression().evaluateAsString(context).ToString();
                coll = context.getConfiguration().getCollation(name)
                    ?? throw new XPathException("Unknown collation " + Err.wrap(name), "XTDE1110", getLocation());
            }
            XPathContextMajor c2 = context.newContext();
            SequenceIterator population = select(context);
            switch (algorithm)
            {
                case GROUP_BY:
                    return new GroupByIterator(population, getGroupingKey(), c2, coll, composite);
                case GROUP_ADJACENT:
                    return new GroupAdjacentIterator(population, getGroupingKey(), c2, coll, composite);
                case GROUP_STARTING:
                    return new GroupStartingIterator(population, (Pattern)getGroupingKey(), c2);
                default:
                    return new GroupEndingIterator(population, (Pattern)getGroupingKey(), c2);
            }
        }

        /// <summary>A context for the action: the focus is the first items of the groups, the current group iterator is set, and there is no current template rule.</summary>
        private XPathContextMajor makeContext(XPathContext context)
        {
            GroupIterator groups = getGroupIterator(context);
            if (sortKeysOp != null)
            {
                groups = new SortedGroupIterator(context, groups, getSortKeyDefinitions());
            }
            XPathContextMajor c2 = context.newContext();
            c2.trackFocus(groups);
            c2.setCurrentGroupIterator(groups);
            c2.setCurrentTemplateRule(null);
            return c2;
        }

        public override void process(Outputter output, XPathContext context)
        {
            XPathContextMajor c2 = makeContext(context);
            FocusIterator focus = c2.getCurrentIterator();
            while (focus.next() != null)
            {
                getActionExpression().process(output, c2);
            }
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            XPathContextMajor c2 = makeContext(context);
            Expression action = getActionExpression();
            return new MappingIterator(c2.getCurrentIterator(), new SequenceMapper.Lambda(item => action.iterate(c2)));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ForEachGroup f = new ForEachGroup(getSelectExpression().copy(rebindings), getActionExpression().copy(rebindings), algorithm,
                getGroupingKey().copy(rebindings), collator, collationOp?.getChildExpression().copy(rebindings));
            f.composite = composite;
            f.inFork = inFork;
            f.setSortKeyDefinitions((SortKeyDefinitionList)getSortKeyDefinitions()?.copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }
    }
}
