namespace Saxon.Hej.functions.hof
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:for-each($seq, $action): the concatenated results of applying $action to each item of $seq.</summary>
    public class ForEachFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[1].head();
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                result.AddRange(dynamicCall(f, context, new Sequence[] { item }).materialize().asIterable());
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
