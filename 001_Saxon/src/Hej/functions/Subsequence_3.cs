namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:subsequence($input, $start, $length); an empty length selects to the end.</summary>
    public class Subsequence_3 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The input is read lazily, through the iterator. An empty length arrives as null and
            // selects up to the end.
            return new LazySequence(Subsequence_2.subsequence(arguments[0].iterate(),
                (NumericValue)arguments[1].head(), (NumericValue)arguments[2].head()));
        }

        public override string getStreamerName() => "Subsequence";
    }
}
