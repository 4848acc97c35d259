using System.IO;
using System.Text;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Dom;

namespace Saxon.Impl.Helpers;

/// <summary>
/// Parses HTML by the HTML5 algorithm into a document node, copied from the wrapped HTML document
/// through the HTML5 converter: HTML elements are in the XHTML namespace, SVG and MathML elements
/// in theirs. With fail-on-error, a parse error is FODC0011.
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
        Receiver converter = new Saxon.Eej.functions.qt4.ParseHtml.Html5Converter(new ComplexContentOutputter(builder));
        converter.open();
        new HtmlDocumentWrapper(doc, baseUri, context.getConfiguration()).copy(converter, CopyOptions.ALL_NAMESPACES, Loc.NONE);
        converter.close();
        return builder.getCurrentRoot();
    }
}
