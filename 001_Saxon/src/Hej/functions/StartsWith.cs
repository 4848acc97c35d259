namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:starts-with: whether the first string starts with the second, under the function's collation.</summary>
    public class StartsWith : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s1 = stringArg(arguments[0]);
            UnicodeString s2 = stringArg(arguments[1]);
            return BooleanValue.get(s2.isEmpty() || (!s1.isEmpty() && getSubstringMatcher(context).startsWith(s1, s2)));
        }
    }
}
