namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>fn:codepoints-to-string: the string made of the given code points; FOCH0001 for one that is not a character of the configured XML version.</summary>
    public class CodepointsToString : SystemFunction
    {
        public override string getStreamerName() => "CodepointsToString";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            IntPredicateProxy checker = context.getConfiguration().getValidCharacterChecker();
            UnicodeBuilder sb = new UnicodeBuilder();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                long cp = ((NumericValue)item).longValue();
                // The range test must come before the cast, because a code point above
                // int.MaxValue would wrap when cast to int. The checker follows the configured XML
                // version, so a value accepted under one version can raise FOCH0001 under another.
                if (cp < 0 || cp > int.MaxValue || !checker.test((int)cp))
                {
                    // The code point appears in hex, so 55296 shows as [xD800].
                    throw new XPathException("Invalid XML character [x" + cp.ToString("X") + "] in codepoints-to-string()", "FOCH0001", context);
                }
                sb.append((int)cp);
            }
            return StringValue.makeStringValue(sb.toUnicodeString());
        }
    }
}
