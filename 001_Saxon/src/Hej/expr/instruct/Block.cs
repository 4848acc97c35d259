namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A sequence of expressions (a sequence constructor, or the comma operator): the result is the
    /// concatenation of the results of the children, in order.
    /// </summary>
    public class Block : Instruction
    {
        private readonly Operand[] operanda;

        public Block(Expression[] children)
        {
            operanda = new Operand[children.Length];
            for (int i = 0; i < children.Length; i++)
            {
                operanda[i] = new Operand(this, children[i], OperandRole.SAME_FOCUS_ACTION);
            }
        }

        /// <summary>An expression for the concatenation of the given ones: empty, the only one, or a block.</summary>
        public static Expression makeBlock(IList<Expression> children)
        {
            if (children.Count == 0)
            {
                // No children gives the empty sequence rather than an empty Block.
                return Literal.makeEmptySequence();
            }
            if (children.Count == 1)
            {
                // A single child is returned as it is, without a wrapper.
                return children[0];
            }
            Expression[] a = new Expression[children.Count];
            children.CopyTo(a, 0);
            return new Block(a);
        }

        public override string getExpressionName() => "sequence";

        public override string getStreamerName() => "Block";

        public Operand[] getOperanda() => operanda;

        private Expression getChildExpression(int n) => operanda[n].getChildExpression();

        public override IEnumerable<Operand> operands() => operanda;

        /// <summary>
        /// Any child of a block may be an updating expression.
        /// </summary>
        protected override bool mayBeUpdating(Operand operand) => true;

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override ItemType getItemType()
        {
            if (operanda.Length == 0)
            {
                // A block with no children delivers no items, so its item type is ErrorType.
                return ErrorType.getInstance();
            }
            ItemType t = getChildExpression(0).getItemType();
            UType u = t.getUType();
            bool same = true;
            for (int i = 1; i < operanda.Length; i++)
            {
                ItemType ti = getChildExpression(i).getItemType();
                same &= ti.Equals(t);
                u = u.union(ti.getUType());
            }
            // Identical child types keep that type. Otherwise the result is the union of their
            // UTypes, for example one covering both element and attribute children.
            return same ? t : u.toItemType();
        }

        protected internal override int computeCardinality()
        {
            // Cardinalities are added, starting from empty. For example, one exactly-one child and
            // one optional child give one or more.
            int card = StaticProperty.EMPTY;
            foreach (Operand o in operanda)
            {
                card = Cardinality.sum(card, o.getChildExpression().getCardinality());
            }
            return card;
        }

        protected internal override int computeSpecialProperties()
        {
            // Starting with every special property set and intersecting with each child keeps only
            // the properties that all children share.
            int props = -1 & StaticProperty.SPECIAL_PROPERTY_MASK;
            foreach (Operand o in operanda)
            {
                props &= o.getChildExpression().getSpecialProperties();
            }
            // Of the shared properties, only "no nodes newly created" is kept for the
            // concatenation.
            return props & StaticProperty.NO_NODES_NEWLY_CREATED;
        }

        /// <summary>After optimizing the children, a sequence of literals becomes one literal.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            // When every child is a literal, their values are joined in child order into a single
            // literal.
            return operanda.All(o => o.getChildExpression() is Literal)
                ? Literal.makeLiteral(SequenceExtent.makeSequenceExtent(operanda.SelectMany(o => ((Literal)o.getChildExpression()).getGroundedValue().asIterable()).ToList()), this)
                : this;
        }

        public override SequenceIterator iterate(XPathContext context) => new BlockIterator(operanda, context);

        public override void process(Outputter output, XPathContext context)
        {
            foreach (Operand o in operanda)
            {
                o.getChildExpression().process(output, context);
            }
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            foreach (Operand o in operanda)
            {
                collectUpdates(o.getChildExpression(), context, pul);
            }
        }

        /// <summary>Push the results of the children in turn, leaving the tail call of the last one, if any.</summary>
        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            // Every child except the last is processed completely. Only the last may leave a tail
            // call.
            for (int i = 0; i < operanda.Length - 1; i++)
            {
                getChildExpression(i).process(output, context);
            }
            // An empty block leaves no tail call.
            return operanda.Length == 0 ? null : processLeavingTail(getChildExpression(operanda.Length - 1), output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] c = new Expression[operanda.Length];
            for (int i = 0; i < c.Length; i++)
            {
                c[i] = getChildExpression(i).copy(rebindings);
            }
            Block copy = new Block(c);
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        /// <summary>Delivers the items of each child in turn, evaluating a child only when the previous one is exhausted.</summary>
        private sealed class BlockIterator : SequenceIterator
        {
            private readonly Operand[] children;
            private readonly XPathContext context;
            private int index;
            private SequenceIterator current;

            internal BlockIterator(Operand[] children, XPathContext context)
            {
                this.children = children;
                this.context = context;
            }

            public Item next()
            {
                while (true)
                {
                    if (current == null)
                    {
                        if (index >= children.Length)
                        {
                            return null;
                        }
                        // Each child is evaluated only when the previous one is exhausted, so a
                        // consumer that stops early never evaluates the later children.
                        current = children[index++].getChildExpression().iterate(context);
                    }
                    Item item = current.next();
                    if (item != null)
                    {
                        return item;
                    }
                    // Once a child is exhausted it is dropped and the loop moves to the next one,
                    // which also skips children that deliver nothing.
                    current = null;
                }
            }

            public void close()
            {
                // Only the child currently being read is closed, since the earlier ones have
                // already run out.
                current?.close();
            }
        }
    }
}
