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
    /// the emitter for the output method (xml, html, xhtml, text), with an indenter,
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
            string method = Whitespace.trim(props.getProperty(SaxonOutputKeys.METHOD)) ?? "xml";
            CharacterMapExpander expander = makeCharacterMapExpander(parameters, pipe);
            string form = Whitespace.trim(props.getProperty("normalization-form"));
            ProxyReceiver normalizer = form == null || form == "none" ? null : new UnicodeNormalizer(form, new Sink(pipe));
            ExpandedStreamResult expanded = result is StreamResult sr ? new ExpandedStreamResult(sr, props) : null;
            SequenceReceiver target;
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
                        break;
                    }
                case "xhtml":
                    {
                        Emitter emitter = newXHTMLEmitter(props);
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = indent ? newXHTMLIndenter(emitter, props) : emitter;
                        break;
                    }
                case "text":
                    {
                        Emitter emitter = new TEXTEmitter();
                        prepareEmitter(emitter, props, pipe, expanded, result);
                        target = emitter;
                        break;
                    }
                default:
                    if (!method.StartsWith("Q{"))
                    {
                        throw new XPathException("Unsupported serialization method " + method, "SEPM0016");
                    }
                    target = createSaxonSerializationMethod(method, parameters, pipe, expander, normalizer, expanded, result);
                    break;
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
            return target;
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

        /// <summary>The XML serializer over an emitter: the emitter itself, or an indenter in front of it if indent="yes".</summary>
        protected internal virtual SequenceReceiver createXMLSerializer(XMLEmitter emitter, SerializationProperties parameters)
        {
            Properties props = parameters.getProperties();
            return "yes".Equals(Whitespace.trim(props.getProperty(SaxonOutputKeys.INDENT))) ? newXMLIndenter(emitter, props) : emitter;
        }

        /// <summary>
        /// The serializer for a method named by an EQName (an implementation-defined method). None is
        /// available here, so this fails; subclasses provide such methods.
        /// </summary>
        protected internal virtual SequenceReceiver createSaxonSerializationMethod(string method, SerializationProperties serProps, PipelineConfiguration pipe, CharacterMapExpander characterMapExpander, ProxyReceiver normalizer, ExpandedStreamResult expandedResult, Result result)
        {
            throw new XPathException("Unknown serialization method " + method).withErrorCode("SXCH0004");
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
