namespace Saxon.Hej.functions.hof
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:for-each($seq, $action): the concatenated results of applying $action to each item of $seq (and, in 4.0, its position).</summary>
    public class ForEachFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[1].head();
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            int position = 0;
            for (Item item; (item = iter.next()) != null;)
            {
                // the 4.0 signature gives the action the position too
                Sequence[] args = f.getArity() > 1 ? new Sequence[] { item, Int64Value.makeIntegerValue(++position) } : new Sequence[] { item };
                result.AddRange(dynamicCall(f, context, args).materialize().asIterable());
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
