namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A reference to a value supplied by the caller in a given slot of the stack frame (such as
    /// the current value of an accumulator), rather than to a declared variable.
    /// </summary>
    public class SuppliedParameterReference : Expression
    {
        private readonly int slotNumber;

        public SuppliedParameterReference(int slot)
        {
            slotNumber = slot;
        }

        public override string getExpressionName() => "supplied";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("slot", slotNumber.ToString())});

        public override ItemType getItemType() => AnyItemType.INSTANCE;

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_LOCAL_VARIABLES;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        /// <summary>The value in the slot; XPDY0002 if none has been supplied.</summary>
        private Sequence evaluateVariable(XPathContext c)
        {
            Sequence value = c.evaluateLocalVariable(slotNumber);
            if (value == null)
            {
                throw new XPathException("No value has been supplied for the parameter in slot " + slotNumber, "XPDY0002", getLocation());
            }
            return value;
        }

        public override Item evaluateItem(XPathContext context) => evaluateVariable(context).head();

        public override SequenceIterator iterate(XPathContext context) => evaluateVariable(context).iterate();

        public override Expression copy(RebindingMap rebindings)
        {
            SuppliedParameterReference copy = new SuppliedParameterReference(slotNumber);
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override string toShortString() => "suppliedParam(" + slotNumber + ")";
    }
}
