namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Atomizes a value that must give at most one atomic value (exactly one unless empty is
    /// allowed); more items, or an empty result where one is required, is XPTY0004.
    /// </summary>
    public sealed class SingletonAtomizer : UnaryExpression
    {
        public override string getStreamerName() => "SingletonAtomizer";

        private readonly bool allowEmpty;
        private readonly RoleDiagnostic role;

        public SingletonAtomizer(Expression sequence, RoleDiagnostic role, bool allowEmpty) : base(sequence)
        {
            this.allowEmpty = allowEmpty;
            this.role = role;
        }

        protected override OperandRole getOperandRole() => OperandRole.SINGLE_ATOMIC;

        public override string getExpressionName() => "atomizeSingleton";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("flags", allowEmpty ? "e" : "")}, ("arg", getBaseExpression()));

        public override ItemType getItemType() => getBaseExpression().getItemType().getAtomizedItemType();

        protected internal override int computeCardinality() => allowEmpty ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => 0;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            AtomicValue result = null;
            SequenceIterator iter = getBaseExpression().iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                // Each item is atomized separately. A single node whose typed value has several
                // atomic values still fails.
                AtomicSequence seq = item.atomize();
                int n = seq.getLength();
                // Fails as soon as any item gives more than one value, or a second value appears.
                // Items that atomize to nothing are skipped, so ([], 5) yields 5.
                if (n > 1 || n == 1 && result != null)
                {
                    throw fail("a sequence of more than one item", context);
                }
                if (n == 1)
                {
                    result = (AtomicValue)seq.head();
                }
            }
            // This covers both an empty operand and one whose items all atomize to nothing.
            if (result == null && !allowEmpty)
            {
                throw fail("an empty sequence", context);
            }
            return result;
        }

        private XPathException fail(string what, XPathContext context)
        {
            // With a role, the message and error code come from the role; without one, the code is
            // XPTY0004. The exception is always flagged as a type error.
            string message = (role == null ? "A single atomic value is required" : "Required cardinality of " + role.getMessage() + " is exactly one")
                + "; supplied value is " + what;
            XPathException e = new XPathException(message, role == null ? "XPTY0004" : role.getErrorCode(), getLocation());
            e.setIsTypeError(true);
            e.setXPathContext(context);
            return e;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SingletonAtomizer a = new SingletonAtomizer(getBaseExpression().copy(rebindings), role, allowEmpty);
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }

        /// <summary>
        /// Equality and hashing ignore role and compare only allowEmpty beyond the base check.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other) && ((SingletonAtomizer)other).allowEmpty == allowEmpty;

        protected internal override int computeHashCode() => base.computeHashCode() ^ (allowEmpty ? 1 : 0);
    }
}
