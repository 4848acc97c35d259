namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:matches: whether some substring of the input matches the regular expression.</summary>
    public class Matches : RegexFunction
    {
        protected internal override bool allowRegexMatchingEmptyString() => true;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return BooleanValue.get(getRegularExpression(arguments, 1, 2).containsMatch(stringArg(arguments[0])));
        }
    }
}
