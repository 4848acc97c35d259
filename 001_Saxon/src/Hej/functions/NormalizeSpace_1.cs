namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:normalize-space with one argument: XML whitespace trimmed and each inner run collapsed to one space.</summary>
    public class NormalizeSpace_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item item = arguments[0].head();
            return item == null ? StringValue.EMPTY_STRING : StringValue.makeStringValue(Whitespace.collapseWhitespace(item.getUnicodeStringValue()));
        }
    }
}
