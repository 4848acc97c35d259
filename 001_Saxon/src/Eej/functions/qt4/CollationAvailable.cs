using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:collation-available: true if the collation URI, resolved against the static base URI, names a
/// collation this configuration supports.
/// </summary>
public class CollationAvailable : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        string uri = arguments[0].head().getStringValue();
        string baseUri = getRetainedStaticContext()?.getStaticBaseUriString();
        if (baseUri != null && !Uri.IsWellFormedUriString(uri, UriKind.Absolute)
            && Uri.TryCreate(baseUri, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, uri, out Uri resolved)) {
            uri = resolved.ToString();
        }
        try {
            return BooleanValue.get(context.getConfiguration().getCollation(uri) != null);
        } catch (XPathException) {
            return BooleanValue.FALSE;
        }
    }
}
