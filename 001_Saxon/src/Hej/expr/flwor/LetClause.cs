namespace Saxon.Hej.expr.flwor
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;

    /// <summary>let $x := SEQ: extends each tuple with $x bound to the value of SEQ.</summary>
    public class LetClause : Clause
    {
        private readonly LocalVariableBinding rangeVariable;

        /// <param name="rangeVariable">the variable; its required type is the declared type (ANY_SEQUENCE if none)</param>
        public LetClause(LocalVariableBinding rangeVariable, Expression sequence)
        {
            this.rangeVariable = rangeVariable;
            addChild(sequence, OperandRole.NAVIGATE);
        }

        public Expression getSequence() => getChild(0);

        public override LocalVariableBinding[] getRangeVariables() => new[] { rangeVariable };

        public override string getClauseName() => "let";

        public override void typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            base.typeCheck(visitor, contextInfo);
            StructuredQName name = rangeVariable.getVariableQName();
            // Unlike a for clause, the whole value is checked against the full declared type,
            // including its occurrence.
            setChild(0, new TypeChecker().staticTypeCheck(getSequence(), rangeVariable.getRequiredType(),
                () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, name.getDisplayName(), 0), visitor));
        }

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings)
        {
            Expression seq = getSequence().copy(rebindings);
            return new LetClause(copyBinding(rangeVariable, rebindings), seq);
        }

        private sealed class Pull : TuplePull
        {
            private readonly LetClause clause;
            private readonly TuplePull source;

            internal Pull(LetClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                // The source must advance first so that the sequence sees the variables bound for
                // the current tuple.
                if (!source.nextTuple(context))
                {
                    return false;
                }
                // The value is evaluated eagerly, once per tuple, and stored in the variable's
                // slot.
                context.setLocalVariable(clause.rangeVariable.getLocalSlotNumber(), ExpressionTool.eagerEvaluate(clause.getSequence(), context));
                return true;
            }
        }
    }
}
