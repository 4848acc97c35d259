using System.Collections.Generic;
using System.Text;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:decode-from-uri: "+" becomes a space and each %XX escape an octet; runs of octets are decoded
/// as UTF-8, with U+FFFD for each invalid sequence, and a "%" not followed by two hexadecimal digits
/// also becomes U+FFFD.
/// </summary>
public class DecodeFromURI : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        Item value = arguments[0].head();
        return new StringValue(value == null ? "" : decode(value.getStringValue()));
    }

    public static string decode(string s) {
        var sb = new StringBuilder(s.Length);
        var octets = new List<byte>();
        var utf8 = new UTF8Encoding(false, false);
        for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (c == '%' && i + 2 < s.Length && isHex(s[i + 1]) && isHex(s[i + 2])) {
                octets.Add(System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                i += 2;
                continue;
            }
            if (octets.Count > 0) {
                sb.Append(utf8.GetString(octets.ToArray()));
                octets.Clear();
            }
            sb.Append(c == '+' ? ' ' : c == '%' ? '\uFFFD' : c);
        }
        sb.Append(utf8.GetString(octets.ToArray()));
        return sb.ToString();
    }

    private static bool isHex(char c) => c is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F';
}
