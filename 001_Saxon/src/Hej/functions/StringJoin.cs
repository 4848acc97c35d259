namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:string-join: the string values of a sequence, joined by an optional separator.</summary>
    public class StringJoin : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The separator is the empty string when the second argument is absent or empty.
            UnicodeString separator = EmptyUnicodeString.getInstance();
            if (arguments.Length > 1 && arguments[1].head() is Item sep)
            {
                separator = sep.getUnicodeStringValue();
            }
            UnicodeBuilder sb = new UnicodeBuilder();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            bool first = true;
            while ((item = iter.next()) != null)
            {
                // The separator goes only between items. Empty input gives a zero-length string,
                // and a single item is returned alone.
                if (!first)
                {
                    sb.append(separator);
                }
                first = false;
                sb.append(item.getUnicodeStringValue());
            }
            return StringValue.makeStringValue(sb.toUnicodeString());
        }
    }
}
