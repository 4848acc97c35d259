namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:ceiling($value): the smallest whole number not less than the argument, of its primitive numeric type.</summary>
    public class Ceiling : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return arguments[0].head() is NumericValue n ? Abs.primitive(n.ceiling()) : (Sequence)EmptySequence.getInstance();
        }
    }
}
