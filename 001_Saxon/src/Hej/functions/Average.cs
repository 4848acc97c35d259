namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:avg($values): the sum of the values divided by their number; empty for an empty input.</summary>
    public class Average : FoldingFunction
    {
        public override Fold getFold(XPathContext context, params Sequence[] additionalArguments)
        {
            return new AverageFold(context);
        }

        internal class AverageFold : Sum.SumFold
        {
            /// <summary>
            /// Empty is given as the result for no input; result() also answers empty while total
            /// is null.
            /// </summary>
            internal AverageFold(XPathContext context) : base(context, EmptySequence.getInstance())
            {
            }

            public override Sequence result()
            {
                switch (total)
                {
                    case null: return EmptySequence.getInstance();
                    // Calculator division follows XPath arithmetic, so integers average to a
                    // decimal: avg(1, 2) is 3 div 2, which is 1.5.
                    case NumericValue n: return Calculator.computeNumeric(n, Calculator.DIV, Int64Value.makeIntegerValue(count));
                    // A dayTimeDuration total is divided directly by the count.
                    case DayTimeDurationValue d: return d.divide(count);
                    // Any other total is taken to be an xs:yearMonthDuration; any other type makes
                    // the cast throw InvalidCastException.
                    default: return ((YearMonthDurationValue)total).divide(count);
                }
            }
        }
    }
}
