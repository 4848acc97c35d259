namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:count($input).</summary>
    public class Count : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence input = arguments[0];
            // A grounded value already knows its length, so it is not iterated. Any other sequence
            // is counted item by item, which consumes its iterator.
            if (input is GroundedValue g)
            {
                return Int64Value.makeIntegerValue(g.getLength());
            }
            SequenceIterator iter = input.iterate();
            long n = 0;
            while (iter.next() != null)
            {
                n++;
            }
            return Int64Value.makeIntegerValue(n);
        }

        public override string getStreamerName() => "Count";
    }
}
