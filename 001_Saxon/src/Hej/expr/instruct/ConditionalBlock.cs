namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A sequence constructor holding xsl:on-empty or xsl:on-non-empty children: the ordinary
    /// children are evaluated first; then each on-non-empty child contributes its content only if
    /// they yielded a significant item, and each on-empty child only if they did not. The results
    /// appear in the order of the children.
    /// </summary>
    public class ConditionalBlock : Instruction
    {
        private readonly Operand[] operanda;

        public ConditionalBlock(Expression[] children)
        {
            operanda = new Operand[children.Length];
            for (int i = 0; i < children.Length; i++)
            {
                // Every child is evaluated with the same focus as the block itself.
                operanda[i] = new Operand(this, children[i], OperandRole.SAME_FOCUS_ACTION);
            }
        }

        public override string getExpressionName() => "condSeq";

        public override string getStreamerName() => "ConditionalBlock";

        public Expression getChildExpression(int n) => operanda[n].getChildExpression();

        public int size() => operanda.Length;

        public override IEnumerable<Operand> operands() => operanda;

        /// <summary>
        /// Both methods materialise the whole result first, since the conditional children depend
        /// on all the ordinary ones.
        /// </summary>
        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        protected internal override int computeCardinality()
        {
            int card = StaticProperty.EMPTY;
            foreach (Operand o in operanda)
            {
                card = Cardinality.sum(card, o.getChildExpression().getCardinality());
            }
            // Conditional children may contribute nothing, so empty is always allowed on top of
            // the sum of the children's cardinalities.
            return Cardinality.union(card, StaticProperty.EMPTY);
        }

        private List<Item> evaluate(XPathContext context)
        {
            // Indexed by child position; entries for on-empty and on-non-empty children stay null
            // after the first pass.
            GroundedValue[] results = new GroundedValue[operanda.Length];
            bool significant = false;
            for (int i = 0; i < operanda.Length; i++)
            {
                Expression e = getChildExpression(i);
                // These are skipped in the first pass because whether they run depends on the
                // results of all the others.
                if (e is OnEmptyExpr || e is OnNonEmptyExpr)
                {
                    continue;
                }
                // Evaluated eagerly so that the items can be tested for significance and then
                // replayed in the original order.
                results[i] = ExpressionTool.eagerEvaluate(e, context);
                foreach (Item item in results[i].asIterable())
                {
                    // Significance is pooled across all ordinary children: one significant item
                    // anywhere counts.
                    significant = significant || SignificantItemDetector.isSignificant(item);
                }
            }
            List<Item> items = new List<Item>();
            for (int i = 0; i < operanda.Length; i++)
            {
                Expression e = getChildExpression(i);
                GroundedValue value = results[i];
                // && binds tighter than ||, so this reads (on-empty and nothing significant) or
                // (on-non-empty and something significant).
                if (e is OnEmptyExpr && !significant || e is OnNonEmptyExpr && significant)
                {
                    value = ExpressionTool.eagerEvaluate(e, context);
                }
                // A conditional child whose condition failed leaves null and contributes nothing.
                if (value != null)
                {
                    items.AddRange(value.asIterable());
                }
            }
            return items;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return SequenceExtent.makeSequenceExtent(evaluate(context)).iterate();
        }

        public override void process(Outputter output, XPathContext context)
        {
            foreach (Item item in evaluate(context))
            {
                output.append(item, getLocation(), ReceiverOption.ALL_NAMESPACES);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] c = new Expression[operanda.Length];
            for (int i = 0; i < c.Length; i++)
            {
                c[i] = getChildExpression(i).copy(rebindings);
            }
            ConditionalBlock copy = new ConditionalBlock(c);
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
