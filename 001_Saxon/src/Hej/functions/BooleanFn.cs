namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:boolean: the effective boolean value of the argument (FORG0006 where it has none).</summary>
    public class BooleanFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) => BooleanValue.get(ExpressionTool.effectiveBooleanValue(arguments[0].iterate()));

        public override string getStreamerName() => "BooleanFn";
    }
}
