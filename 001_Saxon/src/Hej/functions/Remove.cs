namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:remove($input, $positions): the input without the items at the given 1-based positions.</summary>
    public class Remove : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            HashSet<long> positions = new HashSet<long>();
            SequenceIterator pi = arguments[1].iterate();
            Item p;
            while ((p = pi.next()) != null)
            {
                // The positions go into a set, so a duplicate is counted once. A position below 1
                // or beyond the input's length matches nothing and removes nothing.
                positions.Add(((NumericValue)p).longValue());
            }
            if (positions.Count == 0)
            {
                // With no positions, the input is returned as it is, without being read.
                return arguments[0];
            }
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            long position = 0;
            Item item;
            while ((item = iter.next()) != null)
            {
                // The position is incremented before the test, so the first item is position 1.
                if (!positions.Contains(++position))
                {
                    result.Add(item);
                }
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        public override string getStreamerName() => "Remove";
    }
}
