namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Atomizes a sequence: each node is replaced by its typed value, atomic values pass through,
    /// and an item with no typed value (a function, FOTY0013) is an error.
    /// </summary>
    public sealed class Atomizer : UnaryExpression
    {
        public override string getStreamerName() => "Atomizer";

        private readonly RoleDiagnostic role;

        public Atomizer(Expression sequence, RoleDiagnostic role) : base(sequence)
        {
            this.role = role;
        }

        /// <summary>An atomizer over the sequence, or the sequence itself when its items are already atomic.</summary>
        public static Expression makeAtomizer(Expression sequence, RoleDiagnostic role)
        {
            return sequence.getItemType().isPlainType() ? sequence : new Atomizer(sequence, role);
        }

        protected override OperandRole getOperandRole() => OperandRole.ATOMIC_SEQUENCE;

        public override string getExpressionName() => "data";

        public override ItemType getItemType() => getBaseExpression().getItemType().getAtomizedItemType();

        protected internal override int computeCardinality()
        {
            return getBaseExpression().getItemType().isPlainType() ? getBaseExpression().getCardinality() : StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        protected internal override int computeSpecialProperties() => 0;

        public override Expression simplify()
        {
            base.simplify();
            return getBaseExpression().getItemType().isPlainType() ? getBaseExpression() : this;
        }

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            return new MappingIterator(getBaseExpression().iterate(context), new AtomizingFunction(this));
        }

        /// <summary>The typed value of one item, with the location of this expression on any error.</summary>
        internal AtomicSequence atomize(Item item)
        {
            try
            {
                return item.atomize();
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        /// <summary>
        /// The single atomic value of an operand, or null if it is empty; XPTY0004 if atomization
        /// gives more than one value. The expression supplies the location and a description for the message.
        /// </summary>
        internal static AtomicValue atomizeSingle(Expression operand, Expression parent, string description, XPathContext context)
        {
            AtomicValue result = null;
            SequenceIterator iter = operand.iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                foreach (AtomicValue v in item is AtomicValue av ? av : item.atomize())
                {
                    if (result != null)
                    {
                        throw new XPathException("A sequence of more than one item is not allowed as an operand of " + description,
                            "XPTY0004", parent.getLocation()).asTypeError();
                    }
                    result = v;
                }
            }
            return result;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Atomizer a = new Atomizer(getBaseExpression().copy(rebindings), role);
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }

        private sealed class AtomizingFunction : MappingFunction
        {
            private readonly Atomizer atomizer;

            public AtomizingFunction(Atomizer atomizer)
            {
                this.atomizer = atomizer;
            }

            public SequenceIterator map(Item item) => item is AtomicValue ? SingletonIterator.makeIterator(item) : atomizer.atomize(item).iterate();
        }
    }
}
