namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:codepoint-equal: whether two strings are equal code point by code point; empty if either is empty.</summary>
    public class CodepointEqual : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item a = arguments[0].head();
            Item b = arguments[1].head();
            return a == null || b == null ? EmptySequence.getInstance() : BooleanValue.get(a.getUnicodeStringValue().Equals(b.getUnicodeStringValue()));
        }
    }
}
