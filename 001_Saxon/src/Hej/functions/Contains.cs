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
            // The empty-needle test comes first, so contains("", "") is true; swapping the two
            // tests would make it false.
            if (s2.isEmpty())
            {
                return BooleanValue.TRUE;
            }
            if (s1.isEmpty())
            {
                return BooleanValue.FALSE;
            }
            // The matcher comes from the collation, which may treat strings as equal that differ
            // in their code points.
            return BooleanValue.get(getSubstringMatcher(context).contains(s1, s2));
        }
    }
}
