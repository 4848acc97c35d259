namespace Saxon.Hej.ma.json
{
    using System;
    using System.IO;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:json-doc($href, $options?): parse-json applied to the text of the resource at $href (resolved against the static base URI); FOUT1170 if it cannot be read.</summary>
    public class JsonDoc : ParseJsonFn
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item href = arguments[0].head();
            // An empty $href gives the empty sequence.
            if (href == null)
            {
                return EmptySequence.INSTANCE;
            }
            string baseUri = getRetainedStaticContext()?.getStaticBaseUriString();
            // An absolute URI is used as it stands. A relative one is resolved against the static
            // base URI, and without a base URI it raises FOUT1170.
            if (!Uri.TryCreate(href.getStringValue(), UriKind.Absolute, out Uri uri)
                && !(baseUri != null && Uri.TryCreate(new Uri(baseUri), href.getStringValue(), out uri)))
            {
                throw new XPathException("Cannot resolve the URI " + href.getStringValue() + " for json-doc", "FOUT1170");
            }
            string text;
            try
            {
                using (TextReader reader = new StandardUnparsedTextResolver().resolve(uri, "utf-8", context.getConfiguration()))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (IOException e)
            {
                throw new XPathException("Failed to read " + uri + ": " + e.Message, "FOUT1170");
            }
            // A top-level JSON null gives no item, so the result is the empty sequence.
            return parse(StringView.of(text), options(arguments, context), context) ?? (Sequence)EmptySequence.INSTANCE;
        }
    }
}
