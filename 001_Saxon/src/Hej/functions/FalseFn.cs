namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:false: the boolean false.</summary>
    public class FalseFn : SystemFunction
    {
        /// <summary>
        /// The arguments are ignored; the same FALSE instance is always returned.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) => BooleanValue.FALSE;
    }
}
