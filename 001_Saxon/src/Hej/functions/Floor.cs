namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:floor($value): the largest whole number not greater than the argument, of its primitive numeric type.</summary>
    public class Floor : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return arguments[0].head() is NumericValue n ? Abs.primitive(n.floor()) : (Sequence)EmptySequence.getInstance();
        }
    }
}
