namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:empty($input).</summary>
    public class Empty : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator iter = arguments[0].iterate();
            // At most one item is read.
            bool empty = iter.next() == null;
            // Closing the iterator releases the rest of the input without reading it.
            iter.close();
            return BooleanValue.get(empty);
        }

        public override string getStreamerName() => "Empty";
    }
}
