namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>fn:tokenize with a regex and flags: the substrings between the matches; empty for a zero-length input.</summary>
    public class Tokenize_3 : RegexFunction
    {
        protected internal override bool allowRegexMatchingEmptyString() => false;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString input = stringArg(arguments[0]);
            return input.isEmpty() ? EmptySequence.getInstance() : SequenceTool.toLazySequence(getRegularExpression(arguments, 1, 2).tokenize(input));
        }
    }
}
