namespace Saxon.Hej.functions
{
    using System;
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>fn:encode-for-uri: every character except the URI unreserved ones (letters, digits, "-_.~") percent-encoded as UTF-8.</summary>
    public class EncodeForUri : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return StringValue.makeStringValue(escape(stringArg(arguments[0]),
                c => c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '-' || c == '_' || c == '.' || c == '~'));
        }

        /// <summary>The string with each character for which <paramref name="allowed"/> is false replaced by %HH for each byte of its UTF-8 form.</summary>
        public static UnicodeString escape(UnicodeString s, Predicate<int> allowed)
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            for (IntIterator it = s.codePoints(); it.hasNext();)
            {
                int c = it.next();
                if (allowed(c))
                {
                    sb.append(c);
                    continue;
                }
                foreach (byte b in Encoding.UTF8.GetBytes(char.ConvertFromUtf32(c)))
                {
                    sb.append("%" + b.ToString("X2"));
                }
            }
            return sb.toUnicodeString();
        }
    }
}
