using System;
using System.Text;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:collation($options): the UCA collation URI with the options as its query parameters, in the
/// map's order; boolean values are written as "yes" and "no".
/// </summary>
public class CollationFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var options = (MapItem)arguments[0].head();
        var sb = new StringBuilder("http://www.w3.org/2013/collation/UCA");
        char sep = '?';
        foreach (KeyValuePair kvp in options.keyValuePairs()) {
            Item v = kvp.value.head();
            string value = v is BooleanValue b ? (b.getBooleanValue() ? "yes" : "no") : v?.getStringValue() ?? "";
            sb.Append(sep).Append(Uri.EscapeDataString(kvp.key.getStringValue())).Append('=').Append(Uri.EscapeDataString(value));
            sep = ';';
        }
        return new StringValue(sb.ToString());
    }
}
