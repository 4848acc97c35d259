namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:function-arity($func): the number of arguments the function takes.</summary>
    public class FunctionArity : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) =>
            Int64Value.makeIntegerValue(((FunctionItem)arguments[0].head()).getArity());
    }
}
