namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.regex;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:replace: every match of the regex in the input replaced by the replacement string, in which $N
    /// stands for captured group N. In the 4.0 form (<see cref="make40"/>) the replacement may be omitted or
    /// empty (meaning ""), or be a function of the match and its groups, and a regex may match a zero-length string.
    /// </summary>
    public class Replace : RegexFunction
    {
        private bool version40;

        /// <summary>The fn:replace of XPath 4.0.</summary>
        public static Replace make40() => new Replace { version40 = true };

        protected internal override bool allowRegexMatchingEmptyString() => version40;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString input = stringArg(arguments[0]);
            RegularExpression re = getRegularExpression(arguments, 1, 3);
            Item replacement = arguments.Length > 2 ? arguments[2].head() : null;
            if (replacement is FunctionItem fn)
            {
                return StringValue.makeStringValue(re.replaceWith(input, (match, groups) =>
                {
                    List<Item> captured = new List<Item>();
                    for (int i = 1; i < groups.Length; i++)
                    {
                        captured.Add(new UntypedAtomicValue(groups[i] ?? EmptyUnicodeString.getInstance()));
                    }
                    Sequence[] args = { new UntypedAtomicValue(match), SequenceExtent.makeSequenceExtent(captured) };
                    return stringArg(dynamicCall(fn, context, args));
                }));
            }
            return StringValue.makeStringValue(re.replace(input, replacement == null ? EmptyUnicodeString.getInstance() : replacement.getUnicodeStringValue()));
        }
    }
}
