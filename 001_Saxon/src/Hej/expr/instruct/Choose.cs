namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A choice between actions (xsl:choose, xsl:if, if-then-else): the conditions are tested in
    /// order, and the action of the first whose effective boolean value is true is evaluated. If
    /// none is true the result is empty.
    /// </summary>
    public class Choose : Instruction
    {
        /// <summary>The role of an action: one of several alternatives, of which at most one is evaluated.</summary>
        public static readonly OperandRole CHOICE_ACTION = new OperandRole(OperandRole.IN_CHOICE_GROUP, OperandUsage.TRANSMISSION);

        private readonly Operand[] conditionOps;
        private readonly Operand[] actionOps;

        public Choose(Expression[] conditions, Expression[] actions)
        {
            conditionOps = new Operand[conditions.Length];
            actionOps = new Operand[actions.Length];
            // conditions[i] guards actions[i]. The arrays must have equal length, and a shorter
            // actions array fails here.
            for (int i = 0; i < conditions.Length; i++)
            {
                conditionOps[i] = new Operand(this, conditions[i], OperandRole.INSPECT);
                actionOps[i] = new Operand(this, actions[i], CHOICE_ACTION);
            }
        }

        public override string getExpressionName() => "choose";

        public override string getStreamerName() => "Choose";

        /// <summary>The number of branches.</summary>
        public int size() => conditionOps.Length;

        public Expression getCondition(int i) => conditionOps[i].getChildExpression();

        public Expression getAction(int i) => actionOps[i].getChildExpression();

        public IEnumerable<Operand> conditions() => conditionOps;

        /// <summary>
        /// Only the actions may be updating. The conditions never are.
        /// </summary>
        protected override bool mayBeUpdating(Operand operand) => System.Array.IndexOf(actionOps, operand) >= 0;

        /// <summary>Evaluators of the effective boolean values of the conditions, in order.</summary>
        public elab.BooleanEvaluator[] getConditionEvaluators() =>
            System.Array.ConvertAll(conditionOps, o => o.getChildExpression().makeElaborator().elaborateForBoolean());

        /// <summary>The operands in the order condition 1, action 1, condition 2, action 2, ...</summary>
        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>(2 * conditionOps.Length);
            for (int i = 0; i < conditionOps.Length; i++)
            {
                list.Add(conditionOps[i]);
                list.Add(actionOps[i]);
            }
            return list;
        }

        public override int getImplementationMethod()
        {
            int m = EVALUATE_METHOD | ITERATE_METHOD | PROCESS_METHOD;
            // With at most one possible result item, evaluateItem is also supported. Otherwise
            // only iteration and push are.
            if (!Cardinality.allowsMany(getCardinality()))
            {
                return m;
            }
            return ITERATE_METHOD | PROCESS_METHOD;
        }

        public override ItemType getItemType()
        {
            // This reads action 0, so the choose must have at least one branch.
            ItemType t = getAction(0).getItemType();
            UType u = t.getUType();
            bool same = true;
            for (int i = 1; i < actionOps.Length; i++)
            {
                ItemType ti = getAction(i).getItemType();
                same &= ti.Equals(t);
                u = u.union(ti.getUType());
            }
            return same ? t : u.toItemType();
        }

        protected internal override int computeCardinality()
        {
            // The cardinality starts from none and takes the union over all actions.
            int card = 0;
            bool includesTrue = false;
            for (int i = 0; i < actionOps.Length; i++)
            {
                card = Cardinality.union(card, getAction(i).getCardinality());
                // A condition that is literally true guarantees some branch runs. Without one, no
                // branch may run, so empty is added: an exactly-one action then gives zero-or-one.
                includesTrue |= Literal.hasEffectiveBooleanValue(getCondition(i), true);
            }
            return includesTrue ? card : Cardinality.union(card, StaticProperty.EMPTY);
        }

        protected internal override int computeSpecialProperties()
        {
            // A property holds only if every action has it.
            int props = getAction(0).getSpecialProperties();
            for (int i = 1; i < actionOps.Length; i++)
            {
                props &= getAction(i).getSpecialProperties();
            }
            return props;
        }

        /// <summary>The action of the first branch whose condition is true, or null if there is none.</summary>
        private Expression choose(XPathContext context)
        {
            for (int i = 0; i < conditionOps.Length; i++)
            {
                // Conditions are tested in order, and the later ones are never evaluated once one
                // is true.
                if (getCondition(i).effectiveBooleanValue(context))
                {
                    return getAction(i);
                }
            }
            return null;
        }

        /// <summary>After optimizing the operands, the optimizer may turn tests of one operand against constants into a switch.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            // trySwitch gives null when no switch applies, and then this choose is kept.
            return visitor.obtainOptimizer().trySwitch(this, visitor) ?? this;
        }

        public override Item evaluateItem(XPathContext context) => choose(context)?.evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context)
        {
            Expression action = choose(context);
            // When no branch is chosen, the empty iterator is returned rather than null.
            return action == null ? EmptyIterator.INSTANCE : action.iterate(context);
        }

        public override void process(Outputter output, XPathContext context)
        {
            choose(context)?.process(output, context);
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            Expression action = choose(context);
            if (action != null)
            {
                collectUpdates(action, context, pul);
            }
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            Expression action = choose(context);
            // The tail call of the chosen action is passed up. With no branch chosen, there is
            // none.
            return action == null ? null : processLeavingTail(action, output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] c = new Expression[conditionOps.Length];
            Expression[] a = new Expression[actionOps.Length];
            for (int i = 0; i < c.Length; i++)
            {
                c[i] = getCondition(i).copy(rebindings);
                a[i] = getAction(i).copy(rebindings);
            }
            Choose copy = new Choose(c, a);
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
