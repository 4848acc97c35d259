namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// Builds the serialization pipeline for a set of serialization parameters and a destination:
    /// the emitter for the output method (xml, html, xhtml, text, json, adaptive), with an indenter,
    /// a Unicode normalizer and a character map expander in front of it as the parameters ask.
    /// Subclasses may supply other emitters and indenters, and further methods.
    /// </summary>
    public class SerializerFactory
    {
        private readonly Configuration config;

        public SerializerFactory(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        /// <summary>
        /// A receiver that serializes what it is sent to the result. A Receiver given as the result is
        /// returned as it is (an Emitter first gets the output properties).
        /// </summary>
        public virtual Receiver getReceiver(Result result, SerializationProperties parameters, PipelineConfiguration pipe)
        {
            Properties props = parameters.getProperties();
            if (result is Emitter em)
            {
                em.setOutputProperties(props);
                return em;
            }
            if (result is Receiver r)
            {
                return r;
            }
            if (props.getProperty(SaxonOutputKeys.NEXT_IN_CHAIN) is string nextInChain)
            {
                return prepareNextStylesheet(pipe, nextInChain, props.getProperty(SaxonOutputKeys.NEXT_IN_CHAIN_BASE_URI), result);
            }
            string method = Whitespace.trim(props.getProperty(SaxonOutputKeys.METHOD)) ?? "xml";
            CharacterMapExpander expander = makeCharacterMapExpander(parameters, pipe);
            string form = Whitespace.trim(props.getProperty("normalization-form"));
            ProxyReceiver normalizer = form == null || form == "none" ? null : new UnicodeNormalizer(form, new Sink(pipe));
            ExpandedStreamResult expanded = result is StreamResult sr ? new ExpandedStreamResult(sr, props) : null;
            Receiver target;
            bool indent = "yes".Equals(Whitespace.trim(props.getProperty(SaxonOutputKeys.INDENT)));
            switch (method)
            {
                case "xml":
                    {
                        Emitter emitter = newXMLEmitter(props);
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = createXMLSerializer((XMLEmitter)emitter, parameters);
                        break;
                    }
                case "html":
                    {
                        Emitter emitter = newHTMLEmitter(props);
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = "no".Equals(Whitespace.trim(props.getProperty(SaxonOutputKeys.INDENT))) ? emitter : newHTMLIndenter(emitter, props);
                        target = addMetaTagAdjuster(target, props, false);
                        break;
                    }
                case "xhtml":
                    {
                        Emitter emitter = newXHTMLEmitter(props);
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = addMetaTagAdjuster(indent ? newXHTMLIndenter(emitter, props) : emitter, props, true);
                        break;
                    }
                case "text":
                    {
                        Emitter emitter = new TEXTEmitter();
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = addTextOutputFilter(emitter, props);
                        break;
                    }
                case "json":
                case "adaptive":
                    {
                        string order = props.getProperty("{http://saxon.sf.net/}property-order");
                        Emitter emitter = method == "adaptive" ? new AdaptiveEmitter() : new JSONSerializer(order == null ? null : getPropertySorter(order));
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = emitter;
                        break;
                    }
                default:
                    if (!method.StartsWith("Q{"))
                    {
                        throw new XPathException("Unknown serialization method " + method, "SEPM0016");
                    }
                    target = createSaxonSerializationMethod(method, parameters, pipe, expander, normalizer, expanded, result);
                    break;
            }
            bool canonical = "yes".Equals(props.getProperty(SaxonOutputKeys.CANONICAL));
            if (method != "text" && (canonical || props.getProperty(SaxonOutputKeys.ATTRIBUTE_ORDER) != null) && newAttributeSorter(target, props) is ProxyReceiver sorter)
            {
                target = sorter;
            }
            if (canonical)
            {
                target = newNamespaceSorter(target, props);
            }
            if (expander != null)
            {
                expander.setUnderlyingReceiver(target);
                target = expander;
            }
            if (normalizer != null)
            {
                normalizer.setUnderlyingReceiver(target);
                target = normalizer;
            }
            // A raw result sequence (build-tree off) is normalized before the xml, html, xhtml and text methods
            return !parameters.isBuildTree() && method is "xml" or "html" or "xhtml" or "text" ? parameters.makeSequenceNormalizer(target) : target;
        }

        private static Receiver addMetaTagAdjuster(Receiver next, Properties props, bool xhtml)
        {
            return "no".Equals(Whitespace.trim(props.getProperty("include-content-type"))) ? next : new MetaTagAdjuster(next, props, xhtml);
        }

        private void prepareEmitter(Emitter emitter, Properties props, PipelineConfiguration pipe, ExpandedStreamResult expanded, Result result)
        {
            emitter.setPipelineConfiguration(pipe);
            if (result is UnicodeWriterResult uwr)
            {
                emitter.setUnicodeWriter(uwr.getUnicodeWriter());
            }
            else if (expanded != null)
            {
                emitter.setUnicodeWriter(expanded.obtainUnicodeWriter());
                emitter.setMustClose(expanded.isMustCloseAfterUse());
            }
            else
            {
                throw new XPathException("Serialization to a " + result.GetType().Name + " is not supported", "SXRD0004");
            }
            emitter.setOutputProperties(props);
        }

        /// <summary>A character map expander for the maps named in use-character-maps, or null if there are none.</summary>
        private CharacterMapExpander makeCharacterMapExpander(SerializationProperties parameters, PipelineConfiguration pipe)
        {
            string useMaps = parameters.getProperty(SaxonOutputKeys.USE_CHARACTER_MAPS);
            CharacterMapIndex index = parameters.getCharacterMapIndex();
            if (useMaps == null || index == null)
            {
                return null;
            }
            List<CharacterMap> maps = new List<CharacterMap>();
            foreach (string name in XMLEmitter.clarkNames(useMaps))
            {
                CharacterMap map = index.getCharacterMap(StructuredQName.fromClarkName(name));
                if (map == null)
                {
                    throw new XPathException("Character map " + name + " has not been defined", "SEPM0016");
                }
                maps.Add(map);
            }
            if (maps.Count == 0)
            {
                return null;
            }
            CharacterMapExpander expander = new CharacterMapExpander(new Sink(pipe));
            expander.setCharacterMap(maps.Count == 1 ? maps[0] : new CharacterMap(maps));
            return expander;
        }

        /// <summary>The XML serializer over an emitter: the emitter itself, or an indenter in front of it if indent="yes" or canonical="yes".</summary>
        protected internal virtual SequenceReceiver createXMLSerializer(XMLEmitter emitter, SerializationProperties parameters)
        {
            Properties props = parameters.getProperties();
            return "yes".Equals(Whitespace.trim(props.getProperty(SaxonOutputKeys.INDENT))) || "yes".Equals(props.getProperty(SaxonOutputKeys.CANONICAL))
                ? newXMLIndenter(emitter, props) : emitter;
        }

        /// <summary>
        /// The serializer for a method named by an EQName (an implementation-defined method). None is
        /// available here, so this fails; subclasses provide such methods.
        /// </summary>
        protected internal virtual SequenceReceiver createSaxonSerializationMethod(string method, SerializationProperties serProps, PipelineConfiguration pipe, CharacterMapExpander characterMapExpander, ProxyReceiver normalizer, ExpandedStreamResult expandedResult, Result result)
        {
            throw new XPathException("Unknown serialization method " + method).withErrorCode("SXCH0004");
        }

        /// <summary>
        /// Checks the value of a serialization parameter and returns it in normalized form (for
        /// example "true" becomes "yes"). An unknown parameter in no namespace is an error (XQST0109);
        /// parameters in other namespaces are accepted unchanged, except those in the vendor
        /// namespace, which need the extensions (see checkExtensions).
        /// </summary>
        public virtual string checkOutputProperty(string key, string value)
        {
            if (key.StartsWith("{"))
            {
                if (key.StartsWith("{http://saxon.sf.net/}"))
                {
                    checkExtensions(key);
                }
                return value;
            }
            if (value == null)
            {
                return null;
            }
            switch (key)
            {
                case "allow-duplicate-names":
                case "byte-order-mark":
                case "escape-solidus":
                case "escape-uri-attributes":
                case "include-content-type":
                case "indent":
                case "omit-xml-declaration":
                case "undeclare-prefixes":
                case "build-tree":
                    return checkYesOrNo(key, value);
                case "standalone":
                    return Whitespace.trim(value) == "omit" ? "omit" : checkYesOrNo(key, value);
                case "cdata-section-elements":
                case "suppress-indentation":
                case "use-character-maps":
                    return checkListOfEQNames(key, value);
                case "method":
                    {
                        string m = Whitespace.trim(value);
                        if (m == "xml" || m == "html" || m == "xhtml" || m == "text" || m == "json" || m == "adaptive")
                        {
                            return m;
                        }
                        if ((m.StartsWith("Q{") || m.StartsWith("{")) && m.IndexOf(' ') < 0)
                        {
                            return "Q" + checkListOfEQNames(key, m);
                        }
                        throw new XPathException("Invalid value for serialization method: must be xml|html|xhtml|text|json|adaptive or an EQName", "SEPM0016");
                    }
                case "html-version":
                case "version":
                    if (key == "html-version" && !decimal.TryParse(Whitespace.trim(value), global::System.Globalization.NumberStyles.AllowDecimalPoint, global::System.Globalization.CultureInfo.InvariantCulture, out _))
                    {
                        throw new XPathException("Invalid html-version " + Err.wrap(value), "SEPM0016");
                    }
                    return value;
                case "normalization-form":
                    {
                        string f = Whitespace.trim(value);
                        if (NameChecker.isValidNmtoken(StringView.of(f)))
                        {
                            return f;
                        }
                        throw new XPathException("Invalid value for normalization-form", "SEPM0016");
                    }
                case "doctype-public":
                case "doctype-system":
                case "encoding":
                case "item-separator":
                case "json-node-output-method":
                case "media-type":
                case "parameter-document":
                    return value;
                default:
                    throw new XPathException("Unknown serialization parameter " + Err.wrap(key), "XQST0109");
            }
        }

        /// <summary>
        /// Called for a vendor-namespace serialization parameter: such parameters are extensions,
        /// which this factory does not support.
        /// </summary>
        protected internal virtual void checkExtensions(string key)
        {
            throw new XPathException("Serialization parameter " + key + " is an extension not available in this configuration");
        }

        /// <summary>"yes" or "no" for a boolean parameter value (yes/no, true/false, 1/0); SEPM0016 otherwise.</summary>
        protected string checkYesOrNo(string key, string value)
        {
            switch (Whitespace.trim(value))
            {
                case "yes":
                case "true":
                case "1":
                    return "yes";
                case "no":
                case "false":
                case "0":
                    return "no";
                default:
                    throw new XPathException("Serialization parameter " + Err.wrap(key) + " must have the value yes or no", "SEPM0016");
            }
        }

        protected string checkNonNegativeInteger(string key, string value)
        {
            if (!int.TryParse(Whitespace.trim(value), global::System.Globalization.NumberStyles.None, global::System.Globalization.CultureInfo.InvariantCulture, out _))
            {
                throw new XPathException("Serialization parameter " + Err.wrap(key) + " must be a non-negative integer", "SEPM0016");
            }
            return Whitespace.trim(value);
        }

        /// <summary>A whitespace-separated list of EQNames (or Clark names, or NCNames) rewritten as Clark names.</summary>
        protected string checkListOfEQNames(string key, string value)
        {
            return checkNames(key, value, false);
        }

        /// <summary>As checkListOfEQNames, also allowing the token "*".</summary>
        protected string checkListOfEQNamesAllowingStar(string key, string value)
        {
            return checkNames(key, value, true);
        }

        private static string checkNames(string key, string value, bool allowStar)
        {
            List<string> names = new List<string>();
            foreach (string tok in value.Split(new[] { ' ', '\t', '\r', '\n' }, global::System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (allowStar && tok == "*")
                {
                    names.Add(tok);
                    continue;
                }
                string clark = tok.StartsWith("Q{") ? tok.Substring(1) : tok;
                int close = clark.StartsWith("{") ? clark.IndexOf('}') : -1;
                string local = clark.StartsWith("{") ? (close < 0 ? "" : clark.Substring(close + 1)) : clark;
                if (!NameChecker.isValidNCName(local))
                {
                    throw new XPathException("Serialization parameter " + Err.wrap(key) + ": " + Err.wrap(tok) + " is not a valid EQName", "SEPM0016");
                }
                names.Add(clark);
            }
            return string.Join(" ", names);
        }

        /// <summary>The filter in front of a text-method emitter: none here.</summary>
        public virtual Receiver addTextOutputFilter(Receiver next, Properties properties)
        {
            return next;
        }

        /// <summary>
        /// A filter putting attributes in the order of saxon:attribute-order (or canonical order);
        /// null here, as this edition does not reorder attributes.
        /// </summary>
        protected internal virtual ProxyReceiver newAttributeSorter(Receiver next, Properties outputProperties) => null;

        /// <summary>A filter putting namespaces in canonical order: none is needed here, so next itself.</summary>
        protected internal virtual Receiver newNamespaceSorter(Receiver next, Properties outputProperties) => next;

        /// <summary>The order of map keys in JSON output named by saxon:property-order; null (the map's own order) here.</summary>
        protected internal virtual Comparer<AtomicValue> getPropertySorter(string propertyOrder) => null;

        /// <summary>
        /// The receiver for output that a further stylesheet (saxon:next-in-chain, href resolved against
        /// baseURI) is to transform into the result. Chained stylesheets are not available in this edition.
        /// </summary>
        public virtual SequenceReceiver prepareNextStylesheet(PipelineConfiguration pipe, string href, string baseURI, Result result)
        {
            throw new XPathException("saxon:next-in-chain is not available in this configuration", "SXCH0004");
        }

        protected internal virtual Emitter newXMLEmitter(Properties properties) => new XMLEmitter();

        protected internal virtual Emitter newHTMLEmitter(Properties properties)
        {
            return SaxonOutputKeys.isHtmlVersion5(properties) ? new HTML50Emitter() : new HTML40Emitter();
        }

        protected internal virtual Emitter newXHTMLEmitter(Properties properties)
        {
            return SaxonOutputKeys.isXhtmlHtmlVersion5(properties) ? new XHTML5Emitter() : new XHTML1Emitter();
        }

        protected internal virtual ProxyReceiver newXMLIndenter(XMLEmitter next, Properties outputProperties)
        {
            XMLIndenter r = new XMLIndenter(next);
            r.setOutputProperties(outputProperties);
            return r;
        }

        protected internal virtual ProxyReceiver newHTMLIndenter(Receiver next, Properties outputProperties)
        {
            HTMLIndenter r = new HTMLIndenter(next, "html");
            r.setOutputProperties(outputProperties);
            return r;
        }

        protected internal virtual ProxyReceiver newXHTMLIndenter(Receiver next, Properties outputProperties)
        {
            HTMLIndenter r = new HTMLIndenter(next, SaxonOutputKeys.isXhtmlHtmlVersion5(outputProperties) ? "xhtml5" : "xhtml");
            r.setOutputProperties(outputProperties);
            return r;
        }
    }
}
