namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:unordered($input): the items in an order of the implementation's choosing; here the order given.</summary>
    public class Unordered : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return arguments[0];
        }
    }
}
