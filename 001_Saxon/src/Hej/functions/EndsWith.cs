namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:ends-with: whether the first string ends with the second, under the function's collation.</summary>
    public class EndsWith : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s1 = stringArg(arguments[0]);
            UnicodeString s2 = stringArg(arguments[1]);
            return BooleanValue.get(s2.isEmpty() || (!s1.isEmpty() && getSubstringMatcher(context).endsWith(s1, s2)));
        }
    }
}
