namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:subsequence($input, $start): the items from position round($start) on.</summary>
    public class Subsequence_2 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return new LazySequence(subsequence(arguments[0].iterate(), (NumericValue)arguments[1].head(), null));
        }

        /// <summary>
        /// The items whose 1-based position p satisfies round(start) &lt;= p &lt; round(start) + round(length),
        /// with rounding as fn:round; a null length means no upper bound. NaN bounds select nothing.
        /// </summary>
        public static SequenceIterator subsequence(SequenceIterator seq, NumericValue start, NumericValue length)
        {
            double first = System.Math.Floor(start.getDoubleValue() + 0.5);
            double end = length == null ? double.PositiveInfinity : first + System.Math.Floor(length.getDoubleValue() + 0.5);
            if (double.IsNaN(first) || double.IsNaN(end) || first == double.PositiveInfinity || end <= 1 || end <= first)
            {
                seq.close();
                return tree.iter.EmptyIterator.getInstance();
            }
            int min = first < 1 ? 1 : (int)System.Math.Min(first, int.MaxValue);
            int max = end - 1 >= int.MaxValue ? int.MaxValue : (int)(end - 1);
            return SubsequenceIterator.make(seq, min, max);
        }

        public override string getStreamerName() => "Subsequence";
    }
}
