namespace Saxon.Hej.expr
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>Passes on the value of its operand, raising a type error at run time if the number of items is not allowed by the required cardinality.</summary>
    public sealed class CardinalityChecker : UnaryExpression
    {
        /// <summary>
        /// Streaming support is looked up under this name.
        /// </summary>
        public override string getStreamerName() => "CardinalityChecker";

        private readonly int requiredCardinality;
        private readonly Supplier<RoleDiagnostic> role;

        private CardinalityChecker(Expression sequence, int cardinality, Supplier<RoleDiagnostic> role) : base(sequence)
        {
            requiredCardinality = cardinality;
            this.role = role;
        }

        /// <summary>The expression itself if its static cardinality already fits, else a checker around it.</summary>
        public static Expression makeCardinalityChecker(Expression sequence, int cardinality, Supplier<RoleDiagnostic> role)
        {
            return Cardinality.subsumes(cardinality, sequence.getCardinality()) ? sequence : new CardinalityChecker(sequence, cardinality, role);
        }

        public int getRequiredCardinality() => requiredCardinality;

        public RoleDiagnostic getRoleLocator() => role();

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "CheckCardinality";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("card", requiredCardinality.ToString())}, (null, getBaseExpression()));

        protected internal override int computeCardinality()
        {
            // The operand's possible cardinalities, narrowed to those this check lets through.
            int c = getBaseExpression().getCardinality() & requiredCardinality;
            // If the two share none, every evaluation raises the error; the required cardinality
            // is reported rather than zero.
            return c == 0 ? requiredCardinality : c;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            // The item mapper and the end action both use this count, so the end action can tell
            // whether any item passed.
            int count = 0;
            return new ItemMappingIterator(new TerminatedIterator(iter, () =>
            {
                // The end action runs once; counts of 1 and 2 have already been checked as the
                // items passed, so only emptiness is left to check.
                if (count == 0)
                {
                    check(0, context);
                }
            }), ItemMapper.of(item =>
            {
                // Only counts 0, 1 and 2 are tested in check, so items after the second pass
                // unchecked. The error is raised when the consumer reaches the offending item,
                // after earlier items have been delivered.
                check(++count, context);
                return item;
            }));
        }

        public override Item evaluateItem(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            Item first = iter.next();
            check(first == null ? 0 : 1, context);
            // A second item is read only to detect "more than one"; it is not returned.
            if (first != null && iter.next() != null)
            {
                // The iterator is closed before the check; when many items are allowed, only the
                // first is returned.
                iter.close();
                check(2, context);
            }
            return first;
        }

        /// <summary>Raises the type error if a sequence that has reached <paramref name="count"/> items (0, 1, or 2 for many) breaks the cardinality.</summary>
        private void check(int count, XPathContext context)
        {
            string message = null;
            if (count == 0 && !Cardinality.allowsZero(requiredCardinality))
            {
                message = "An empty sequence is not allowed as the ";
            }
            else if (count == 1 && (requiredCardinality & StaticProperty.ALLOWS_ONE) == 0)
            {
                message = "The only value allowed for the ";
            }
            else if (count == 2 && !Cardinality.allowsMany(requiredCardinality))
            {
                message = "A sequence of more than one item is not allowed as the ";
            }
            if (message != null)
            {
                RoleDiagnostic r = role();
                // The suffix applies only to count 1, where the message reads "The only value
                // allowed for the ... is an empty sequence".
                XPathException err = new XPathException(message + r.getMessage() + (count == 1 ? " is an empty sequence" : ""), r.getErrorCode(), getLocation());
                err.setIsTypeError(true);
                err.setXPathContext(context);
                throw err;
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CardinalityChecker c = new CardinalityChecker(getBaseExpression().copy(rebindings), requiredCardinality, role);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        public override bool Equals(object other) => base.Equals(other) && ((CardinalityChecker)other).requiredCardinality == requiredCardinality;

        protected internal override int computeHashCode() => base.computeHashCode() ^ requiredCardinality;

        /// <summary>Runs an action when the underlying iterator reports its end.</summary>
        private sealed class TerminatedIterator : SequenceIterator
        {
            private readonly SequenceIterator iter;
            private readonly global::System.Action atEnd;
            /// <summary>
            /// Guards atEnd so it runs once, even if next() is called again after the end.
            /// </summary>
            private bool ended;

            public TerminatedIterator(SequenceIterator iter, global::System.Action atEnd)
            {
                this.iter = iter;
                this.atEnd = atEnd;
            }

            public Item next()
            {
                Item item = iter.next();
                if (item == null && !ended)
                {
                    ended = true;
                    atEnd();
                }
                return item;
            }

            public void close() => iter.close();
        }
    }
}
