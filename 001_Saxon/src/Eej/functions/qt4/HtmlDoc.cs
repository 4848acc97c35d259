/*
 * Loads an HTML resource by URI and returns the parsed result item. The href is resolved against
 * the static base URI and fetched through a list of resource resolvers, and the resulting stream
 * is handed to the HTML parsing helper; an empty href gives the empty sequence.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejavax.xml.transform;
using Saxon.Impl.Helpers;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.lib;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.io;

namespace Saxon.Eej.functions.qt4;

public class HtmlDoc : SystemFunction {

    /// <summary>
    /// Declares the encoding and fail-on-error options, the latter defaulting to false.
    /// </summary>
    public static OptionsParameter makeOptionsParameter() {
        var op = new OptionsParameter(40);
        op.addAllowedOption("encoding", SequenceType.SINGLE_STRING, null);
        op.addAllowedOption("fail-on-error", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
        return op;
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var config = context.getConfiguration();
        var href = (StringValue)arguments[0].head();
        if (href == null) {
            return EmptySequence.getInstance();
        }
        IDictionary<string, GroundedValue> options = new Dictionary<string, GroundedValue>();
        // Options are processed only when a non-empty second argument is supplied; otherwise the
        // dictionary stays empty and the lookups below are guarded by null checks.
        if (getArity() >= 2) {
            var optionsMap = (MapItem)arguments[1].head();
            if (optionsMap != null) {
                options = getDetails().optionDetails.processSuppliedOptions(optionsMap, context, 40);
            }
        }

        Uri absoluteURI;
        try {
            absoluteURI = ResolveURI.makeAbsolute(href.getStringValue(), getStaticBaseUriString());
        }
        catch (UriFormatException) {
            throw new XPathException("Invalid URI supplied to html-doc: " + href.getStringValue(), "FOUT1170");
        }

        // The request asks for the resource as binary data, with no specific purpose.
        var urlRequest = new JJ_ResourceRequest();
        urlRequest.uri = absoluteURI.ToString();
        urlRequest.baseUri = getStaticBaseUriString();
        urlRequest.nature = "https://www.iana.org/assignments/media-types/application/binary";
        urlRequest.purpose = null;

        var encoding = (StringValue)MapUtils.Get(options, "encoding");
        var fail = (BooleanValue)MapUtils.Get(options, "fail-on-error");

        // Resolvers are passed in this order: the controller's, then the configuration's, then a
        // direct resolver.
        Source resolved = urlRequest.resolve(new JJ_ResourceResolver[] {
            context.getController().getResourceResolver(),
            config.getResourceResolver(),
            new Saxon.Callbacks.DirectResourceResolver(config)});
        if (resolved == null) {
            throw new XPathException("html-doc(): failed to resolve URI " + href);
        }
        // Only a stream source can be parsed; any other kind of source fails with FOUT1170, while
        // no source at all raises a plain resolution error.
        if (resolved is StreamSource) {
            bool failOnError = fail != null && fail.getBooleanValue();
            string encodingParam = encoding != null ? encoding.getStringValue() : null;
            return parseHtml((StreamSource)resolved, encodingParam, failOnError, context, getStaticBaseUriString());
        }
        throw new XPathException("Resolver for html-doc() returned non-StreamSource", "FOUT1170");
    }

    /// <summary>
    /// Reads the source's input stream and parses it with the static base URI.
    /// </summary>
    private Item parseHtml(StreamSource resolved, string encoding, bool fail, XPathContext context, string baseUri)
    {
        var inputStream = resolved.getInputStream();
        return Saxon.Impl.Helpers.ParseHtml.ParseStream(context, inputStream, baseUri);
    }
}
