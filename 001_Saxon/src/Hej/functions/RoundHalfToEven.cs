namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:round-half-to-even: round to a precision (default 0), a half going to the even neighbour; the numeric type is kept.</summary>
    public class RoundHalfToEven : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is NumericValue val))
            {
                return EmptySequence.getInstance();
            }
            long precision = arguments.Length > 1 && arguments[1].head() is NumericValue p ? p.longValue() : 0;
            return Round.round(val, precision, Round.RoundingRule.HALF_TO_EVEN);
        }
    }
}
