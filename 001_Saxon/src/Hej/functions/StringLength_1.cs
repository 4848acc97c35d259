namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:string-length with one argument: the length of the string in code points (0 for the empty sequence).</summary>
    public class StringLength_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item item = arguments[0].head();
            return Int64Value.makeIntegerValue(item == null ? 0 : item.getUnicodeStringValue().length());
        }
    }
}
