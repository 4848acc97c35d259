namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:string($item): the string value of the item, "" for the empty sequence (FOTY0014 for a function item).</summary>
    public class String_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item item = arguments[0].head();
            try
            {
                return item == null ? StringValue.EMPTY_STRING : new StringValue(item.getUnicodeStringValue());
            }
            catch (trans.UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        public override string getStreamerName() => "StringFn";
    }
}
