namespace Saxon.Hej.functions
{
    using System;
    using System.Collections.Generic;
    using Saxon.Callbacks;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// The XSLT document($uris, $base) function, and the loading of documents by URI that it shares with
    /// fn:doc and the collection functions: resources come from the execution's resource resolver, then
    /// the configuration's, then direct access, and each document loaded is kept in the document pool.
    /// </summary>
    public class DocumentFn : SystemFunction
    {
        private const string XML_NATURE = "https://www.iana.org/assignments/media-types/application/xml";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo baseNode = getArity() == 2 ? (NodeInfo)arguments[1].head() : null;
            List<NodeInfo> result = new List<NodeInfo>();
            SequenceIterator iter = arguments[0].iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                string baseURI = baseNode != null ? baseNode.getBaseURI() : item is NodeInfo n ? n.getBaseURI() : getStaticBaseUriString();
                SequenceIterator uris = item.atomize().iterate();
                for (Item uri; (uri = uris.next()) != null;)
                {
                    NodeInfo doc = makeDoc(uri.getStringValue(), baseURI, getRetainedStaticContext()?.getPackageData(),
                        context.getConfiguration().getParseOptions(), context, null, false);
                    if (doc != null)
                    {
                        result.Add(doc);
                    }
                }
            }
            return SequenceExtent.from(new DocumentOrderIterator(new ListIterator.Of<NodeInfo>(result), GlobalOrderComparer.getInstance()));
        }

        /// <summary>
        /// The document at the URI (resolved against the base URI), loaded once per execution; with a
        /// fragment identifier, the element with that ID (null if there is none). A URI that cannot be
        /// loaded stays unavailable for the rest of the execution.
        /// </summary>
        /// <param name="silent">if true, a failure gives null rather than an error</param>
        /// <exception cref="XPathException">FODC0005 for an invalid URI, FODC0002 if the resource cannot be read or parsed</exception>
        public static NodeInfo makeDoc(string href, string baseURI, PackageData packageData, ParseOptions options, XPathContext c, Location locator, bool silent)
        {
            int hash = href.IndexOf('#');
            string fragment = hash < 0 ? null : href.Substring(hash + 1);
            DocumentPool pool = c.getController().getDocumentPool();
            DocumentKey key = null;
            try
            {
                string uri = resolveURI(hash < 0 ? href : href.Substring(0, hash), baseURI, locator);
                key = new DocumentKey(uri);
                TreeInfo doc = pool.find(key);
                if (doc == null)
                {
                    if (pool.isMarkedUnavailable(key))
                    {
                        throw new XPathException("Document " + uri + " is unavailable in this execution", "FODC0002", locator);
                    }
                    Builder builder = c.getController().makeBuilder();
                    sendDoc(href, baseURI, packageData, c, locator, builder, options);
                    doc = builder.getCurrentRoot().getTreeInfo();
                    pool.add(doc, key);
                }
                return fragment == null ? doc.getRootNode() : doc.selectID(fragment, false);
            }
            catch (XPathException)
            {
                if (key != null)
                {
                    pool.markUnavailable(key);
                }
                if (silent)
                {
                    return null;
                }
                throw;
            }
        }

        /// <summary>Sends the document at the URI (resolved against the base URI), parsed with the options, to the receiver; it is not pooled.</summary>
        /// <exception cref="XPathException">FODC0005 for an invalid URI, FODC0002 if the resource cannot be read or parsed</exception>
        public static void sendDoc(string href, string baseURI, PackageData packageData, XPathContext c, Location locator, Receiver @out, ParseOptions options)
        {
            int hash = href.IndexOf('#');
            JJ_ResourceRequest request = new JJ_ResourceRequest
            {
                uri = resolveURI(hash < 0 ? href : href.Substring(0, hash), baseURI, locator),
                baseUri = baseURI,
                relativeUri = href,
                nature = XML_NATURE
            };
            Configuration config = c.getConfiguration();
            try
            {
                Source source = request.resolve(c.getResourceResolver(), config.getResourceResolver(), new DirectResourceResolver(config));
                if (source == null)
                {
                    throw new XPathException("Cannot retrieve document " + request.uri, "FODC0002", locator);
                }
                // the space-stripping rules of the stylesheet package apply to every document it loads
                SpaceStrippingRule rule = packageData is style.StylesheetPackage sp && sp.getSpaceStrippingRule() != NoElementsSpaceStrippingRule.INSTANCE
                    ? sp.getSpaceStrippingRule() : options?.getSpaceStrippingRule();
                Sender.send(source, rule == null || rule == NoElementsSpaceStrippingRule.INSTANCE ? @out : new Stripper(rule, @out), options);
            }
            catch (XPathException e)
            {
                // a resource that is not well-formed is FODC0002, not the parser's own error
                throw e.getErrorCodeQName()?.getLocalPart() == "SXXP0003" ? new XPathException(e.Message, "FODC0002", locator) : e.maybeWithErrorCode("FODC0002");
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException().maybeWithErrorCode("FODC0002");
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                throw new XPathException("Cannot read document " + request.uri + ": " + e.Message, "FODC0002", locator);
            }
        }

        /// <summary>The absolute form of a URI reference; FODC0005 if it is invalid, FODC0002 if it is relative with no base URI.</summary>
        internal static string resolveURI(string href, string baseURI, Location locator)
        {
            if (!Uri.IsWellFormedUriString(href, UriKind.RelativeOrAbsolute) && !Uri.TryCreate(href, UriKind.Absolute, out _))
            {
                throw new XPathException("Invalid URI " + href, "FODC0005", locator);
            }
            Uri absolute = DirectResourceResolver.makeAbsolute(href, baseURI);
            if (absolute == null)
            {
                throw new XPathException("Cannot resolve the relative URI " + href + (baseURI == null ? ": no base URI is known" : " against " + baseURI), "FODC0002", locator);
            }
            return absolute.AbsoluteUri;
        }
    }
}
