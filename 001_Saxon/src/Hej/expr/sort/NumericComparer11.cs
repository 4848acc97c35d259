namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.lib;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Compares values as doubles, as in XPath 1.0 compatibility mode: numbers by their double
    /// value, other values by converting their string value with the XSD 1.1 rules for xs:double
    /// (NaN if it is not a number). For ordering NaN is less than every number and equal to NaN;
    /// for equality it equals nothing.
    /// </summary>
    public class NumericComparer11 : AtomicComparer
    {
        private static readonly NumericComparer11 instance = new NumericComparer11();

        public static NumericComparer11 getInstance()
        {
            return instance;
        }

        public StringCollator getCollator()
        {
            return null;
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            return asDouble(a).CompareTo(asDouble(b));
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            return asDouble(a) == asDouble(b);
        }

        public string save()
        {
            return "NC11";
        }

        /// <summary>This comparer: it needs nothing from the context.</summary>
        public AtomicComparer provideContext(Saxon.Hej.expr.XPathContext context) => this;

        private static double asDouble(AtomicValue v)
        {
            if (v is NumericValue n)
            {
                return n.getDoubleValue();
            }
            return StringToDouble11.getInstance().convertString(v.getUnicodeStringValue()) is DoubleValue d ? d.getDoubleValue() : double.NaN;
        }
    }
}
