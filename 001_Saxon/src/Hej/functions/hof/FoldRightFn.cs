namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:fold-right($seq, $zero, $f): $f applied to each item, from the last, and the value accumulated from the items after it, starting from $zero.</summary>
    public class FoldRightFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[2].head();
            GroundedValue input = arguments[0].materialize();
            GroundedValue data = arguments[1].materialize();
            for (int i = input.getLength() - 1; i >= 0; i--)
            {
                data = dynamicCall(f, context, new Sequence[] { input.itemAt(i), data }).materialize();
            }
            return data;
        }
    }
}
