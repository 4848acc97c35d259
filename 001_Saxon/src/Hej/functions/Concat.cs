namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:concat: the string values of all the atomic items in its arguments, joined with no separator.</summary>
    public class Concat : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            foreach (Sequence arg in arguments)
            {
                SequenceIterator iter = arg.iterate();
                Item item;
                while ((item = iter.next()) != null)
                {
                    sb.append(item.getUnicodeStringValue());
                }
            }
            return StringValue.makeStringValue(sb.toUnicodeString());
        }
    }
}
