namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>
    /// fn:translate: each character of the input found in the map string is replaced by the character at the
    /// same position in the translation string (the first occurrence counts), or dropped if there is none.
    /// </summary>
    public class Translate : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return translate(StringValue.makeStringValue(stringArg(arguments[0])), (StringValue)arguments[1].head(), (StringValue)arguments[2].head());
        }

        /// <summary>The input with the characters of map replaced by those of trans, as fn:translate does.</summary>
        public static StringValue translate(StringValue input, StringValue map, StringValue trans)
        {
            UnicodeString m = map.getUnicodeStringValue();
            UnicodeString t = trans.getUnicodeStringValue();
            Dictionary<int, int> table = new Dictionary<int, int>();
            for (long i = 0; i < m.length(); i++)
            {
                table.TryAdd(m.codePointAt(i), i < t.length() ? t.codePointAt(i) : -1);
            }
            UnicodeBuilder sb = new UnicodeBuilder();
            for (IntIterator it = input.getUnicodeStringValue().codePoints(); it.hasNext();)
            {
                int c = it.next();
                if (!table.TryGetValue(c, out int r))
                {
                    sb.append(c);
                }
                else if (r >= 0)
                {
                    sb.append(r);
                }
            }
            return StringValue.makeStringValue(sb.toUnicodeString());
        }
    }
}
