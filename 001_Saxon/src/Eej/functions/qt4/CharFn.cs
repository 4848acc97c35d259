using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:char: the character with a given codepoint, HTML5 character reference name (such as "nbsp",
/// without the ampersand and semicolon) or backslash escape ("\n", "\r", "\t"). FOCH0005 for an
/// unknown name or a codepoint that is not an XML character.
/// </summary>
public class CharFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var value = (AtomicValue)arguments[0].head();
        if (value is NumericValue n) {
            long cp = n.longValue();
            if (cp < 1 || cp > 0x10FFFF || !context.getConfiguration().getValidCharacterChecker().test((int)cp)) {
                throw new XPathException("Codepoint " + cp + " is not a valid XML character", "FOCH0005", context);
            }
            return new StringValue(new UnicodeBuilder().append((int)cp).toUnicodeString());
        }
        string name = value.getStringValue();
        string s = name switch {
            "\\n" => "\n",
            "\\r" => "\r",
            "\\t" => "\t",
            _ => name.Length == 0 ? null : AngleSharp.Html.HtmlEntityProvider.Resolver.GetSymbol(name + ";")
        };
        if (s == null) {
            throw new XPathException("Unknown character name '" + name + "'", "FOCH0005", context);
        }
        return new StringValue(s);
    }
}
