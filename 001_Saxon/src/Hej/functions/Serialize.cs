namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using System.IO;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Hej.z;
    using Type = Saxon.Hej.type.Type;
    using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

    /// <summary>
    /// fn:serialize($input, $options?): the input serialized to a string, after sequence normalization (except for the json and adaptive methods),
    /// with the parameters of an output:serialization-parameters element or of a map (omit-xml-declaration
    /// defaults to yes).
    /// </summary>
    public class Serialize : SystemFunction
    {
        /// <summary>
        /// In a map, these parameters take xs:boolean values, which are written as "yes" or "no".
        /// </summary>
        private static readonly ISet<string> BOOLEAN_PARAMS = new HashSet<string> {
            "allow-duplicate-names", "byte-order-mark", "escape-uri-attributes", "include-content-type", "indent",
            "omit-xml-declaration", "undeclare-prefixes" };

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // With one argument, or with empty options, the default properties are used.
            Item options = getArity() > 1 ? arguments[1].head() : null;
            SerializerFactory factory = context.getConfiguration().getSerializerFactory();
            SerializationProperties props;
            if (options == null)
            {
                props = new SerializationProperties();
            }
            else if (options is MapItem map)
            {
                props = fromMap(map, factory);
            }
            else if (options is NodeInfo e && e.getNodeKind() == Type.ELEMENT && e.getLocalPart() == "serialization-parameters"
                && e.getURI() == SerializationParamsHandler.NAMESPACE)
            {
                // The element form is read by the handler, which also supplies the properties.
                SerializationParamsHandler handler = new SerializationParamsHandler();
                handler.setSerializationParams(e);
                props = handler.getSerializationProperties();
            }
            else
            {
                throw new XPathException("The options of serialize() must be a map or an output:serialization-parameters element", "XPTY0004", context);
            }
            // omit-xml-declaration is set to yes only when the options leave it unset.
            if (props.getProperty("omit-xml-declaration") == null)
            {
                props.setProperty("omit-xml-declaration", "yes");
            }
            StringWriter writer = new StringWriter();
            // The serializer writes into an in-memory StringWriter, and its text becomes the
            // result.
            Receiver r = factory.getReceiver(new StreamResult(writer), props, context.getController().makePipelineConfiguration());
            r.open();
            string method = props.getProperty("method");
            // The json and adaptive methods get the raw items, including maps and arrays, with no
            // normalization.
            if (method == "json" || method == "adaptive")
            {
                foreach (Item item in arguments[0].materialize().asIterable())
                {
                    r.append(item);
                }
            }
            else
            {
                // Every other method gets one normalized document, copied with all its namespaces.
                normalize(arguments[0], props.getProperty("item-separator"), context).copy(r, CopyOptions.ALL_NAMESPACES, Loc.NONE);
            }
            // The receiver is closed before the writer is read, so that all output has reached the
            // writer.
            r.close();
            return new StringValue(writer.ToString());
        }

        /// <summary>Parameters from an options map; entries that name no serialization parameter are ignored.</summary>
        private static SerializationProperties fromMap(MapItem map, SerializerFactory factory)
        {
            SerializationProperties props = new SerializationProperties();
            CharacterMapIndex charMaps = null;
            foreach (KeyValuePair pair in map.keyValuePairs())
            {
                // A QName key becomes a Clark name. A key with no namespace gives the bare local
                // name, and only such keys match the standard parameter names.
                string key = pair.key is QNameValue qk ? qk.getStructuredQName().getClarkName() : pair.key.getStringValue();
                string value;
                Item first = pair.value.head();
                // A map given for use-character-maps becomes one character map under a fixed name.
                // The parameter's value is that name.
                if (key == "use-character-maps" && first is MapItem chars)
                {
                    IntHashMap<string> mapping = new IntHashMap<string>();
                    foreach (KeyValuePair c in chars.keyValuePairs())
                    {
                        string ch = c.key.getStringValue();
                        // Each key must be exactly one character, or SEPM0016 is raised.
                        // ConvertToUtf32 then reads the code point at index 0, including a
                        // surrogate pair.
                        if (StringView.of(ch).length() != 1)
                        {
                            throw new XPathException("A character map key must be a single character", "SEPM0016");
                        }
                        mapping.put(char.ConvertToUtf32(ch, 0), c.value.head().getStringValue());
                    }
                    StructuredQName name = new StructuredQName("", NamespaceUri.of(SerializationParamsHandler.NAMESPACE), "use-character-maps");
                    charMaps = new CharacterMapIndex();
                    charMaps.putCharacterMap(name, new CharacterMap(name, mapping));
                    value = name.getClarkName();
                }
                else if (BOOLEAN_PARAMS.Contains(key) || key == "standalone")
                {
                    if (first != null && !(first is BooleanValue))
                    {
                        throw new XPathException("The serialization parameter " + key + " must be a boolean", "XPTY0004");
                    }
                    // An empty value gives "omit". A value that is not a boolean raises XPTY0004.
                    value = first == null ? "omit" : ((BooleanValue)first).getBooleanValue() ? "yes" : "no";
                }
                else if (key == "cdata-section-elements" || key == "suppress-indentation" || (key == "method" && first is QNameValue))
                {
                    List<string> names = new List<string>();
                    foreach (Item q in pair.value.asIterable())
                    {
                        StructuredQName qn = ((QNameValue)q).getStructuredQName();
                        // The QNames are joined by spaces. A method QName in a namespace is
                        // written as an EQName; all others are written as Clark names.
                        names.Add(key == "method" && !qn.getNamespaceUri().isEmpty() ? qn.getEQName() : qn.getClarkName());
                    }
                    value = string.Join(" ", names);
                }
                else
                {
                    // An empty value gives null, which leaves the parameter unset.
                    value = first?.getStringValue();
                }
                try
                {
                    // The factory checks the value and may rewrite it. Code XQST0109 skips this
                    // entry, and any other error propagates.
                    value = factory.checkOutputProperty(key, value);
                }
                catch (XPathException e) when (e.getErrorCodeQName()?.getLocalPart() == "XQST0109")
                {
                    continue;
                }
                if (value != null)
                {
                    props.setProperty(key, value);
                }
            }
            // The character-map index is attached only when a use-character-maps map was given.
            return charMaps == null ? props : new SerializationProperties(props.getProperties(), charMaps);
        }

        /// <summary>
        /// Sequence normalization: arrays flattened; atomic values written as text, separated by the item
        /// separator or, without one, adjacent values by a space; document nodes replaced by their children;
        /// all in one new document. SENR0001 for attribute and namespace nodes, maps and functions.
        /// </summary>
        private static NodeInfo normalize(Sequence input, string separator, XPathContext context)
        {
            List<Item> items = new List<Item>();
            flatten(input, items);
            Builder builder = context.getController().makeBuilder();
            builder.open();
            builder.startDocument(0);
            UnicodeBuilder text = new UnicodeBuilder();
            bool lastWasAtomic = false;
            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i];
                // Once a separator is set, it goes between every two items, nodes included, as
                // part of the pending text.
                if (i > 0 && separator != null)
                {
                    text.append(separator);
                }
                if (item is AtomicValue)
                {
                    // Without a separator, only adjacent atomic values get a space between them,
                    // so 1, 2 gives "1 2".
                    if (lastWasAtomic && separator == null)
                    {
                        text.append(" ");
                    }
                    text.append(item.getUnicodeStringValue());
                    lastWasAtomic = true;
                    continue;
                }
                lastWasAtomic = false;
                // After flattening, maps, functions, and attribute and namespace nodes all raise
                // SENR0001.
                if (!(item is NodeInfo node) || node.getNodeKind() == Type.ATTRIBUTE || node.getNodeKind() == Type.NAMESPACE)
                {
                    throw new XPathException("Cannot serialize " + Err.depict(item) + " outside an element", "SENR0001", context);
                }
                // Pending text is written as one text node before the node, which keeps the
                // document order.
                if (!text.isEmpty())
                {
                    builder.characters(text.toUnicodeString(), Loc.NONE, 0);
                    text.clear();
                }
                // A document node contributes its children, so the result never nests a document.
                foreach (NodeInfo n in node.getNodeKind() == Type.DOCUMENT ? node.children() : new[] { node })
                {
                    n.copy(builder, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
                }
            }
            // Text that follows the last node is flushed here.
            if (!text.isEmpty())
            {
                builder.characters(text.toUnicodeString(), Loc.NONE, 0);
            }
            builder.endDocument();
            builder.close();
            return builder.getCurrentRoot();
        }

        /// <summary>
        /// Arrays are flattened at any depth: [1, [2, 3]] gives 1, 2, 3, and an empty array
        /// contributes nothing.
        /// </summary>
        private static void flatten(Sequence input, List<Item> items)
        {
            foreach (Item item in input.materialize().asIterable())
            {
                if (item is ArrayItem array)
                {
                    foreach (GroundedValue member in array.members())
                    {
                        flatten(member, items);
                    }
                }
                else
                {
                    items.Add(item);
                }
            }
        }
    }
}
