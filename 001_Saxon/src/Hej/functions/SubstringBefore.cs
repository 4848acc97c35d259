namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:substring-before: the part of the first string before the first match of the second (zero-length if none), under the function's collation.</summary>
    public class SubstringBefore : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s1 = stringArg(arguments[0]);
            UnicodeString s2 = stringArg(arguments[1]);
            return s1.isEmpty() || s2.isEmpty() ? StringValue.EMPTY_STRING : StringValue.makeStringValue(getSubstringMatcher(context).substringBefore(s1, s2));
        }
    }
}
