using System.IO;
using System.Text;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Impl.Helpers;

/// <summary>
/// Parses HTML by the HTML5 algorithm into a document node: HTML elements are in the XHTML
/// namespace, SVG and MathML elements in theirs; attributes whose names are not XML names are
/// dropped. With fail-on-error, a parse error is FODC0011.
/// </summary>
public static class ParseHtml
{
    /// <summary>Parses a string, or binary content decoded by the given encoding (else as the content declares, else UTF-8).</summary>
    public static Sequence BuildHtmlDocument(AtomicValue html, bool failOnError, string encoding, string baseUri, XPathContext context) {
        if (html is BinaryValue binary) {
            byte[] bytes = binary.getBinaryValue();
            return encoding == null
                ? parse(p => p.ParseDocument(new MemoryStream(bytes)), failOnError, baseUri, context)
                : parse(p => p.ParseDocument(Encoding.GetEncoding(encoding).GetString(bytes)), failOnError, baseUri, context);
        }
        return parse(p => p.ParseDocument(html.getStringValue()), failOnError, baseUri, context);
    }

    /// <summary>Parses HTML read from a stream, lenient about errors.</summary>
    public static NodeInfo ParseStream(XPathContext context, Stream input, string baseUri) =>
        parse(p => p.ParseDocument(input), false, baseUri, context);

    private static NodeInfo parse(System.Func<HtmlParser, IDocument> parseWith, bool failOnError, string baseUri, XPathContext context) {
        IDocument doc;
        try {
            doc = parseWith(new HtmlParser(new HtmlParserOptions { IsStrictMode = failOnError }));
        } catch (HtmlParseException e) {
            throw new XPathException("HTML parsing failed: " + e.Message, "FODC0011", context);
        }
        Builder builder = context.getController().makeBuilder();
        builder.setBaseURI(baseUri);
        var o = new ComplexContentOutputter(builder);
        o.open();
        o.startDocument(0);
        foreach (INode child in doc.ChildNodes) {
            send(child, o);
        }
        o.endDocument();
        o.close();
        return builder.getCurrentRoot();
    }

    private static void send(INode node, Outputter o) {
        switch (node) {
            case IElement e:
                o.startElement(new FingerprintedQName("", NamespaceUri.of(e.NamespaceUri ?? ""), e.LocalName), Untyped.INSTANCE, Loc.NONE, 0);
                foreach (IAttr a in e.Attributes) {
                    if (NameChecker.isValidNCName(a.LocalName) && a.NamespaceUri != "http://www.w3.org/2000/xmlns/") {
                        NodeName name = string.IsNullOrEmpty(a.NamespaceUri) ? new NoNamespaceName(a.LocalName)
                            : new FingerprintedQName(a.Prefix ?? "", NamespaceUri.of(a.NamespaceUri), a.LocalName);
                        o.attribute(name, BuiltInAtomicType.UNTYPED_ATOMIC, a.Value, Loc.NONE, 0);
                    }
                }
                o.startContent();
                foreach (INode child in e.ChildNodes) {
                    send(child, o);
                }
                o.endElement();
                break;
            case IText t:
                o.characters(StringView.tidy(t.Data), Loc.NONE, 0);
                break;
            case IComment c:
                o.comment(StringView.tidy(c.Data), Loc.NONE, 0);
                break;
        }
    }
}
