namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Compares an untypedAtomic value with a number (either way round) by converting the untyped
    /// value to xs:double, as a general comparison does; FORG0001 if it is not a number.
    /// </summary>
    public sealed class UntypedNumericComparer : AtomicComparer
    {
        public StringCollator getCollator() => CodepointCollator.getInstance();

        private static double toDouble(AtomicValue v)
        {
            return v is NumericValue n ? n.getDoubleValue()
                : ((NumericValue)Converter.convert(v, BuiltInAtomicType.DOUBLE, ConversionRules.DEFAULT)).getDoubleValue();
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b) => toDouble(a).CompareTo(toDouble(b));

        public bool comparesEqual(AtomicValue a, AtomicValue b) => toDouble(a) == toDouble(b);

        public string save() => "QUNC";

        /// <summary>This comparer: it needs nothing from the context.</summary>
        public AtomicComparer provideContext(XPathContext context) => this;
    }
}
