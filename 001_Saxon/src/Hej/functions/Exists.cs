namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:exists($input).</summary>
    public class Exists : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator iter = arguments[0].iterate();
            // At most one item is read.
            bool exists = iter.next() != null;
            // Closing the iterator releases the rest of the input without reading it.
            iter.close();
            return BooleanValue.get(exists);
        }

        public override string getStreamerName() => "Exists";
    }
}
