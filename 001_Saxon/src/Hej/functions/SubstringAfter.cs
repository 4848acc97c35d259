namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:substring-after: the part of the first string after the first match of the second (zero-length if none), under the function's collation.</summary>
    public class SubstringAfter : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s1 = stringArg(arguments[0]);
            UnicodeString s2 = stringArg(arguments[1]);
            return s2.isEmpty() ? StringValue.makeStringValue(s1) : s1.isEmpty() ? StringValue.EMPTY_STRING : StringValue.makeStringValue(getSubstringMatcher(context).substringAfter(s1, s2));
        }
    }
}
