namespace Saxon.Hej.expr.flwor
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// for $x (allowing empty)? (at $p)? in SEQ: for each input tuple, one tuple per item of SEQ, binding $x to
    /// the item and $p to its position. Allowing empty, an empty SEQ gives one tuple with $x empty and $p 0.
    /// </summary>
    public class ForClause : Clause
    {
        private readonly LocalVariableBinding rangeVariable;
        private readonly LocalVariableBinding positionVariable;
        private bool allowingEmpty;

        /// <param name="rangeVariable">the variable; its required type is that of one item</param>
        /// <param name="positionVariable">the positional variable, or null</param>
        public ForClause(LocalVariableBinding rangeVariable, LocalVariableBinding positionVariable, Expression sequence)
        {
            this.rangeVariable = rangeVariable;
            this.positionVariable = positionVariable;
            addChild(sequence, OperandRole.NAVIGATE);
        }

        public void setAllowingEmpty(bool allowingEmpty)
        {
            this.allowingEmpty = allowingEmpty;
        }

        public Expression getSequence() => getChild(0);

        public override LocalVariableBinding[] getRangeVariables() => present(rangeVariable, positionVariable);

        public override string getClauseName() => "for";

        /// <summary>Check each item of the sequence against the declared item type of the variable.</summary>
        public override void typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            base.typeCheck(visitor, contextInfo);
            StructuredQName name = rangeVariable.getVariableQName();
            // The variable holds one item at a time, so the sequence is checked as zero or more of
            // the variable's item type. The declared occurrence is not applied to the whole
            // sequence.
            setChild(0, new TypeChecker().staticTypeCheck(getSequence(), SequenceType.zeroOrMore(rangeVariable.getRequiredType().getPrimaryType()),
                () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, name.getDisplayName(), 0), visitor));
        }

        public override int getTupleCardinality(int input)
        {
            int card = getSequence().getCardinality();
            // Allowing empty adds exactly one per input tuple, because an empty sequence still
            // yields one tuple. For example, a statically empty sequence then counts as zero or
            // one per input.
            return Cardinality.multiply(input, allowingEmpty ? Cardinality.union(card, StaticProperty.EXACTLY_ONE) : card);
        }

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings)
        {
            Expression seq = getSequence().copy(rebindings);
            ForClause copy = new ForClause(copyBinding(rangeVariable, rebindings), copyBinding(positionVariable, rebindings), seq);
            // The constructor does not take allowingEmpty, so it is copied separately.
            copy.allowingEmpty = allowingEmpty;
            return copy;
        }

        private sealed class Pull : TuplePull
        {
            private readonly ForClause clause;
            private readonly TuplePull source;
            /// <summary>
            /// A null iter means the next input tuple must be fetched before any item can be read.
            /// </summary>
            private SequenceIterator iter;
            private int position;

            internal Pull(ForClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                // This loops past input tuples whose sequence is empty, unless allowing empty
                // turns such a tuple into one output tuple.
                while (true)
                {
                    if (iter == null)
                    {
                        if (!source.nextTuple(context))
                        {
                            return false;
                        }
                        // The sequence is evaluated again for each input tuple, after the source
                        // has bound that tuple's variables.
                        iter = clause.getSequence().iterate(context);
                        // Positions restart at 1 within each input tuple.
                        position = 0;
                    }
                    Item item = iter.next();
                    if (item != null)
                    {
                        bind(context, item, ++position);
                        return true;
                    }
                    // Dropping the exhausted iterator makes the next pass fetch a new input tuple.
                    iter = null;
                    // A position of 0 means this input tuple's sequence produced no item.
                    if (position == 0 && clause.allowingEmpty)
                    {
                        bind(context, EmptySequence.INSTANCE, 0);
                        return true;
                    }
                }
            }

            private void bind(XPathContext context, Sequence value, int pos)
            {
                context.setLocalVariable(clause.rangeVariable.getLocalSlotNumber(), value);
                // The positional variable is bound only when one was declared.
                if (clause.positionVariable != null)
                {
                    context.setLocalVariable(clause.positionVariable.getLocalSlotNumber(), new Int64Value(pos));
                }
            }
        }
    }
}
