namespace Saxon.Hej.expr.flwor
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A FLWOR expression: a list of clauses, starting with for, let or window, that build a stream of tuples
    /// of variable bindings, and a return expression evaluated once per tuple, the results concatenated.
    /// To build one: make a LocalVariableBinding per variable (for: typed as one item; let, window: the declared
    /// type or ANY_SEQUENCE), refer to it by new LocalVariableReference(binding), complete each clause, then call
    /// new FLWORExpression(clauses, returnExpression). "group by $k := E" is a LetClause for $k and a GroupByClause,
    /// which gives every variable of the clauses before it a new binding. ExpressionTool.allocateSlots gives the slots.
    /// </summary>
    public class FLWORExpression : Expression
    {
        private readonly List<Clause> clauses;
        private readonly Operand returnOp;

        public FLWORExpression(IList<Clause> clauses, Expression returnExpression)
        {
            this.clauses = new List<Clause>(clauses);
            bool repeated = false;
            List<LocalVariableBinding> inScope = new List<LocalVariableBinding>();
            foreach (Clause c in this.clauses)
            {
                c.attach(this, repeated);
                repeated |= c is ForClause || c is WindowClause || c is GroupByClause;
                if (c is OrderByClause ob)
                {
                    ob.setTupleVariables(inScope.ToArray());
                }
                if (c is GroupByClause)
                {
                    inScope.Clear();
                }
                inScope.AddRange(c.getRangeVariables());
            }
            returnOp = new Operand(this, returnExpression, repeated ? new OperandRole(OperandRole.HIGHER_ORDER, OperandUsage.TRANSMISSION) : OperandRole.SAME_FOCUS_ACTION);
        }

        public List<Clause> getClauseList() => clauses;

        public Expression getReturnClause() => returnOp.getChildExpression();

        protected override bool mayBeUpdating(Operand operand) => operand == returnOp;

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            foreach (Clause c in clauses)
            {
                list.AddRange(c.operands());
            }
            list.Add(returnOp);
            return list;
        }

        public override string getExpressionName() => "FLWOR";

        /// <summary>Its clauses bind variables that its operands may use, so no common subexpression is moved out above it.</summary>
        public override bool allowExtractingCommonSubexpressions() => false;

        /// <summary>Type-check the clauses in order (against the declared types of their variables), then the return expression.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            foreach (Clause c in clauses)
            {
                c.typeCheck(visitor, contextInfo);
            }
            returnOp.typeCheck(visitor, contextInfo);
            return this;
        }

        public override ItemType getItemType() => getReturnClause().getItemType();

        protected internal override int computeCardinality()
        {
            int card = StaticProperty.EXACTLY_ONE;
            foreach (Clause c in clauses)
            {
                card = c.getTupleCardinality(card);
            }
            return Cardinality.multiply(card, getReturnClause().getCardinality());
        }

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        /// <summary>The tuple stream of the last clause, in the given context.</summary>
        private TuplePull makeTupleStream(XPathContext context)
        {
            TuplePull stream = new Singularity();
            foreach (Clause c in clauses)
            {
                stream = c.getPullStream(stream, context);
            }
            return stream;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return new ReturnIterator(makeTupleStream(context), getReturnClause(), context);
        }

        public override void process(Outputter output, XPathContext context)
        {
            TuplePull tuples = makeTupleStream(context);
            while (tuples.nextTuple(context))
            {
                getReturnClause().process(output, context);
            }
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            TuplePull tuples = makeTupleStream(context);
            while (tuples.nextTuple(context))
            {
                collectUpdates(getReturnClause(), context, pul);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            List<Clause> copies = clauses.ConvertAll(c => c.copy(rebindings));
            FLWORExpression copy = new FLWORExpression(copies, getReturnClause().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override string toShortString() => clauses[0].getClauseName() + " ... return " + getReturnClause().toShortString();

        /// <summary>The stream before the first clause: one tuple, binding nothing.</summary>
        private sealed class Singularity : TuplePull
        {
            private bool done;

            public override bool nextTuple(XPathContext context)
            {
                bool first = !done;
                done = true;
                return first;
            }
        }

        /// <summary>The items of the return expression evaluated for each tuple in turn.</summary>
        private sealed class ReturnIterator : SequenceIterator
        {
            private readonly TuplePull tuples;
            private readonly Expression action;
            private readonly XPathContext context;
            private SequenceIterator current;

            internal ReturnIterator(TuplePull tuples, Expression action, XPathContext context)
            {
                this.tuples = tuples;
                this.action = action;
                this.context = context;
            }

            public Item next()
            {
                while (true)
                {
                    Item item = current?.next();
                    if (item != null)
                    {
                        return item;
                    }
                    if (!tuples.nextTuple(context))
                    {
                        current = null;
                        return null;
                    }
                    current = action.iterate(context);
                }
            }
        }
    }
}
