namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:codepoints-to-string: the string made of the given code points; FOCH0001 for one that is not an XML character.</summary>
    public class CodepointsToString : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                long cp = ((NumericValue)item).longValue();
                if (!isXmlChar(cp))
                {
                    throw new XPathException("Invalid XML character [x" + cp.ToString("X") + "] in codepoints-to-string()", "FOCH0001", context);
                }
                sb.append((int)cp);
            }
            return StringValue.makeStringValue(sb.toUnicodeString());
        }

        private static bool isXmlChar(long c) =>
            c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF);
    }
}
