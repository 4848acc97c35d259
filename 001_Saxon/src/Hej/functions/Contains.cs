namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:contains: whether the first string contains the second, under the function's collation.</summary>
    public class Contains : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s1 = stringArg(arguments[0]);
            UnicodeString s2 = stringArg(arguments[1]);
            if (s2.isEmpty())
            {
                return BooleanValue.TRUE;
            }
            if (s1.isEmpty())
            {
                return BooleanValue.FALSE;
            }
            if (!(getStringCollator() is SubstringMatcher matcher))
            {
                throw new XPathException("The collation requested for contains() does not support substring matching", "FOCH0004", context);
            }
            return BooleanValue.get(matcher.contains(s1, s2));
        }

        private static UnicodeString stringArg(Sequence arg)
        {
            Item item = arg.head();
            return item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue();
        }
    }
}
