namespace Saxon.Hej.expr.flwor
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// (stable)? order by SPEC, ...: reads all the tuples, evaluating the keys in each, and delivers them
    /// sorted by the keys, tuples with equal keys in input order (so every order by is stable).
    /// </summary>
    public class OrderByClause : Clause
    {
        /// <summary>
        /// Stays empty until setTupleVariables is called, and then no variable values travel with
        /// the tuples.
        /// </summary>
        private LocalVariableBinding[] tupleVariables = new LocalVariableBinding[0];

        public OrderByClause(SortKeyDefinition[] sortKeys)
        {
            addChild(new SortKeyDefinitionList(sortKeys), OperandRole.SAME_FOCUS_ACTION);
        }

        public SortKeyDefinitionList getSortKeyDefinitions() => (SortKeyDefinitionList)getChild(0);

        /// <summary>Set by the FLWOR expression: the variables of the clauses before this one, whose values are reordered.</summary>
        internal void setTupleVariables(LocalVariableBinding[] variables)
        {
            tupleVariables = variables;
        }

        /// <summary>
        /// An order by binds no variables of its own; it only reorders the values of variables
        /// bound by earlier clauses.
        /// </summary>
        public override LocalVariableBinding[] getRangeVariables() => new LocalVariableBinding[0];

        public override string getClauseName() => "order by";

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings)
        {
            SortKeyDefinitionList keys = (SortKeyDefinitionList)getSortKeyDefinitions().copy(rebindings);
            return new OrderByClause(new List<SortKeyDefinition>(keys).ToArray());
        }

        private sealed class Pull : TuplePull
        {
            private readonly OrderByClause clause;
            private readonly TuplePull source;
            private List<Sequence[]> tuples;
            private int[] order;
            private int next;

            internal Pull(OrderByClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                LocalVariableBinding[] vars = clause.tupleVariables;
                // The first call drains the whole source before any tuple is delivered, because
                // sorting needs every key.
                if (tuples == null)
                {
                    SortKeyDefinitionList keys = clause.getSortKeyDefinitions();
                    AtomicComparer[] comparers = keys.makeComparators(context);
                    tuples = new List<Sequence[]>();
                    List<AtomicValue[]> keyValues = new List<AtomicValue[]>();
                    while (source.nextTuple(context))
                    {
                        // The values are captured now, because the source's next call to nextTuple
                        // overwrites the same slots.
                        tuples.Add(System.Array.ConvertAll(vars, v => context.evaluateLocalVariable(v.getLocalSlotNumber())));
                        // The keys are evaluated while this tuple is bound, so keyValues[i] always
                        // belongs to tuples[i].
                        keyValues.Add(keys.evaluateKeys(context));
                    }
                    // The order holds indexes into tuples in sorted sequence. For example,
                    // ascending keys 3, 1, 2 give the order 1, 2, 0.
                    order = SortKeyDefinitionList.sortOrder(keyValues, comparers);
                }
                // An empty source gives an empty order, so the first call already returns false.
                if (next == order.Length)
                {
                    return false;
                }
                Sequence[] tuple = tuples[order[next++]];
                // The slots are restored so that later clauses and the return expression see the
                // reordered tuple.
                for (int i = 0; i < vars.Length; i++)
                {
                    context.setLocalVariable(vars[i].getLocalSlotNumber(), tuple[i]);
                }
                return true;
            }
        }
    }
}
