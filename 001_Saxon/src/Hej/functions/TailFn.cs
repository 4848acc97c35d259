namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:tail($input): every item but the first.</summary>
    public class TailFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator iter = arguments[0].iterate();
            // The first item is read and discarded. Empty input gives an empty result.
            iter.next();
            return new LazySequence(iter);
        }
    }
}
