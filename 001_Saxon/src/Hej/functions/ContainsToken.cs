namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:contains-token: whether some whitespace-separated token of the input strings equals the (trimmed) token, under the function's collation.</summary>
    public class ContainsToken : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // A token that is empty after trimming cannot equal any token of the input, so the
            // result is false at once.
            UnicodeString token = Whitespace.trim(stringArg(arguments[1]));
            if (token.isEmpty())
            {
                return BooleanValue.FALSE;
            }
            StringCollator collator = getStringCollator();
            SequenceIterator iter = arguments[0].iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                // Splitting is on the four XML whitespace characters, and empty pieces are
                // dropped. For example, "a  b\t" yields "a" and "b".
                foreach (string t in item.getStringValue().Split(new[] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    // The first matching token in any item ends the search; later items are never
                    // read.
                    if (collator.comparesEqual(StringView.tidy(t), token))
                    {
                        return BooleanValue.TRUE;
                    }
                }
            }
            return BooleanValue.FALSE;
        }
    }
}
