namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:data($input): the atomized values of the items (FOTY0013 for a function item).</summary>
    public class Data_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Every value is collected before the result is built; one item may atomize to several
            // values or to none.
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                SequenceIterator values = item.atomize().iterate();
                for (Item v; (v = values.next()) != null;)
                {
                    result.Add(v);
                }
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
