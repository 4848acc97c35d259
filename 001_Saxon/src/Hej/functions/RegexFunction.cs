namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.om;
    using Saxon.Hej.regex;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;

    /// <summary>
    /// Base of the functions that take a regular expression and flags. The expression is compiled through
    /// the configuration; the last one compiled is kept, so a call in a loop with the same pattern compiles it once.
    /// </summary>
    public abstract class RegexFunction : SystemFunction
    {
        private Tuple<UnicodeString, string, RegularExpression> lastCompiled;

        /// <summary>False if a regex that matches the zero-length string is an error (FORX0003) for this function.</summary>
        protected internal abstract bool allowRegexMatchingEmptyString();

        /// <summary>The compiled regex of argument regexArg with the flags of argument flagsArg (no flags if that argument is absent or empty).</summary>
        /// <exception cref="XPathException">FORX0001 for bad flags, FORX0002 for a bad regex, FORX0003 for a regex matching "" where that is not allowed</exception>
        public RegularExpression getRegularExpression(Sequence[] args, int regexArg, int flagsArg)
        {
            UnicodeString pattern = args[regexArg].head().getUnicodeStringValue();
            string flags = flagsArg < args.Length ? stringArg(args[flagsArg]).ToString() : "";
            Tuple<UnicodeString, string, RegularExpression> last = lastCompiled;
            if (last != null && last.Item1.Equals(pattern) && last.Item2 == flags)
            {
                return last.Item3;
            }
            RegularExpression re = getRetainedStaticContext().getConfiguration().compileRegularExpression(pattern, flags, "XP30", null);
            if (!allowRegexMatchingEmptyString() && re.matchesEmptyString())
            {
                throw new XPathException("The regular expression in " + getFunctionName().getDisplayName() + "() must not match a zero-length string", "FORX0003");
            }
            lastCompiled = Tuple.Create(pattern, flags, re);
            return re;
        }
    }
}
