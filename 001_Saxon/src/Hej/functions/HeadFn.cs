namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:head($input): the first item, or the empty sequence.</summary>
    public class HeadFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return SequenceTool.itemOrEmpty(arguments[0].head());
        }
    }
}
