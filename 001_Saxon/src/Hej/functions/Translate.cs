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
            UnicodeString input = stringArg(arguments[0]);
            UnicodeString map = stringArg(arguments[1]);
            UnicodeString trans = stringArg(arguments[2]);
            Dictionary<int, int> table = new Dictionary<int, int>();
            for (long i = 0; i < map.length(); i++)
            {
                table.TryAdd(map.codePointAt(i), i < trans.length() ? trans.codePointAt(i) : -1);
            }
            UnicodeBuilder sb = new UnicodeBuilder();
            for (IntIterator it = input.codePoints(); it.hasNext();)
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
