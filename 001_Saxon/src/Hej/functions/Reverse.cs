namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:reverse($input).</summary>
    public class Reverse : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The whole input is read into a list first, because it must be complete before it can
            // be reversed.
            List<Item> items = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                items.Add(item);
            }
            items.Reverse();
            return SequenceExtent.makeSequenceExtent(items);
        }

        public override string getStreamerName() => "Reverse";
    }
}
