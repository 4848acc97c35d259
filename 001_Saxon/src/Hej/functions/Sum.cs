namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:sum($values, $zero?): the sum of numbers (with type promotion), of yearMonthDurations or of
    /// dayTimeDurations, untypedAtomic values being taken as xs:double; $zero (default 0) if there are none.
    /// </summary>
    public class Sum : FoldingFunction
    {
        public override Fold getFold(XPathContext context, params Sequence[] additionalArguments)
        {
            // When $zero is not given, it defaults to the integer 0.
            return new SumFold(context, additionalArguments.Length > 0 ? additionalArguments[0] : Int64Value.makeIntegerValue(0));
        }

        /// <summary>Adds up the items, checking that they are all numbers or all durations of one kind (else FORG0006).</summary>
        internal class SumFold : Fold
        {
            private readonly XPathContext context;
            private readonly Sequence zero;
            protected AtomicValue total;
            protected long count;

            internal SumFold(XPathContext context, Sequence zero)
            {
                this.context = context;
                this.zero = zero;
            }

            public void processItem(Item item)
            {
                AtomicValue v = (AtomicValue)item;
                if (v.isUntypedAtomic())
                {
                    // An untypedAtomic value is first converted to xs:double, so untyped "3" plus
                    // 2 gives the double 5.
                    v = Converter.convert(v, BuiltInAtomicType.DOUBLE, context.getConfiguration().getConversionRules());
                }
                // count is only kept up to date here. It is protected so that subclasses can use
                // it.
                count++;
                // The first value fixes what kind of total this is. A first value of any other
                // type reaches the error branch.
                if (total == null && (v is NumericValue || v is DayTimeDurationValue || v is YearMonthDurationValue))
                {
                    total = v;
                }
                else if (total is NumericValue tn && v is NumericValue vn)
                {
                    // Calculator applies numeric type promotion, so an integer plus a decimal
                    // gives a decimal.
                    total = Calculator.computeNumeric(tn, Calculator.PLUS, vn);
                }
                else if (total is DayTimeDurationValue td && v is DayTimeDurationValue vd)
                {
                    total = td.add(vd);
                }
                else if (total is YearMonthDurationValue ty && v is YearMonthDurationValue vy)
                {
                    total = ty.add(vy);
                }
                else
                {
                    // A mix of kinds raises FORG0006 as a type error. The message names avg() when
                    // the fold belongs to Average.
                    throw new XPathException("Input to " + (this is Average.AverageFold ? "avg" : "sum") + "() contains " +
                        (total == null ? "a value of type " + v.getItemType().getDisplayName() : "a mix of types that cannot be added"), "FORG0006", context)
                        .asTypeError();
                }
            }

            /// <summary>
            /// The fold never stops early, so every item is checked.
            /// </summary>
            public bool isFinished() => false;

            /// <summary>
            /// When there is no input, $zero is returned unchanged, even if it is an empty
            /// sequence.
            /// </summary>
            public virtual Sequence result() => total ?? zero;
        }
    }
}
