namespace Saxon.Hej.expr.flwor
{
    using Saxon.Hej.value;

    /// <summary>count $n: binds $n to the position (from 1) of each tuple in the stream.</summary>
    public class CountClause : Clause
    {
        private readonly LocalVariableBinding rangeVariable;

        public CountClause(LocalVariableBinding rangeVariable)
        {
            this.rangeVariable = rangeVariable;
        }

        public override LocalVariableBinding[] getRangeVariables() => new[] { rangeVariable };

        public override string getClauseName() => "count";

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings) => new CountClause(copyBinding(rangeVariable, rebindings));

        private sealed class Pull : TuplePull
        {
            private readonly CountClause clause;
            private readonly TuplePull source;
            /// <summary>
            /// The count is a long and is never reset, so it numbers every tuple in this stream.
            /// </summary>
            private long count;

            internal Pull(CountClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                if (!source.nextTuple(context))
                {
                    return false;
                }
                // The count is incremented before binding, so the first tuple gets 1. It is bound
                // only after the source has produced a tuple.
                context.setLocalVariable(clause.rangeVariable.getLocalSlotNumber(), new Int64Value(++count));
                return true;
            }
        }
    }
}
