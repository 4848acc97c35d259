namespace Saxon.Hej.expr.flwor
{
    /// <summary>where COND: keeps the tuples for which the effective boolean value of COND is true.</summary>
    public class WhereClause : Clause
    {
        public WhereClause(Expression predicate)
        {
            addChild(predicate, OperandRole.INSPECT);
        }

        public Expression getPredicate() => getChild(0);

        public override LocalVariableBinding[] getRangeVariables() => new LocalVariableBinding[0];

        public override string getClauseName() => "where";

        /// <summary>
        /// A where clause may drop every tuple, so zero is allowed whatever the input cardinality.
        /// </summary>
        public override int getTupleCardinality(int input) => input | StaticProperty.ALLOWS_ZERO;

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings) => new WhereClause(getPredicate().copy(rebindings));

        private sealed class Pull : TuplePull
        {
            private readonly WhereClause clause;
            private readonly TuplePull source;

            internal Pull(WhereClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                // Rejected tuples are skipped. The accepted tuple's variables remain set in the
                // context for the following clauses.
                while (source.nextTuple(context))
                {
                    if (clause.getPredicate().effectiveBooleanValue(context))
                    {
                        return true;
                    }
                }
                // Reached only when the source is exhausted.
                return false;
            }
        }
    }
}
