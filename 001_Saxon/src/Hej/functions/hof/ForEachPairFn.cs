namespace Saxon.Hej.functions.hof
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:for-each-pair($seq1, $seq2, $action): $action applied to the items at the same positions, up to the end of the shorter sequence.</summary>
    public class ForEachPairFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[2].head();
            List<Item> result = new List<Item>();
            SequenceIterator i1 = arguments[0].iterate();
            SequenceIterator i2 = arguments[1].iterate();
            for (Item a, b; (a = i1.next()) != null && (b = i2.next()) != null;)
            {
                result.AddRange(dynamicCall(f, context, new Sequence[] { a, b }).materialize().asIterable());
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
