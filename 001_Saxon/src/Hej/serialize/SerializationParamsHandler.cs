namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Type = Saxon.Hej.type.Type;
    using Saxon.Hej.z;

    /// <summary>
    /// Reads serialization parameters from an output:serialization-parameters element (a
    /// serialization parameter document), including a character map given by use-character-maps.
    /// </summary>
    public class SerializationParamsHandler
    {
        public const string NAMESPACE = "http://www.w3.org/2010/xslt-xquery-serialization";
        private static readonly NamespaceUri OUTPUT = NamespaceUri.of(NAMESPACE);

        /// <summary>
        /// Only these names are accepted in the output namespace; any other name there fails with
        /// SEPM0017.
        /// </summary>
        private static readonly ISet<string> knownParameters = new global::System.Collections.Generic.HashSet<string> {
            "allow-duplicate-names", "build-tree", "byte-order-mark", "cdata-section-elements", "doctype-public",
            "doctype-system", "encoding", "escape-solidus", "escape-uri-attributes", "html-version",
            "include-content-type", "indent", "item-separator", "json-node-output-method", "media-type", "method",
            "normalization-form", "omit-xml-declaration", "standalone", "suppress-indentation",
            "undeclare-prefixes", "version" };

        private readonly Properties properties = new Properties();
        private CharacterMapIndex characterMaps;

        /// <summary>Reads the parameters from the element (or from the document node that contains it).</summary>
        public void setSerializationParams(NodeInfo node)
        {
            // For a document node, the last element child is used; with no element child, the
            // check below rejects it.
            if (node.getNodeKind() == Type.DOCUMENT)
            {
                NodeInfo element = null;
                foreach (NodeInfo child in node.children())
                {
                    if (child.getNodeKind() == Type.ELEMENT)
                    {
                        element = child;
                    }
                }
                node = element;
            }
            if (node == null || node.getNodeKind() != Type.ELEMENT || !node.getNamespaceUri().Equals(OUTPUT) || node.getLocalPart() != "serialization-parameters")
            {
                throw invalid("the outermost element must be output:serialization-parameters");
            }
            foreach (NodeInfo child in node.children())
            {
                if (child.getNodeKind() != Type.ELEMENT)
                {
                    continue;
                }
                string local = child.getLocalPart();
                string key;
                // Names in other namespaces are stored under their Clark name; names in no
                // namespace are rejected.
                if (child.getNamespaceUri().Equals(OUTPUT))
                {
                    if (local == "use-character-maps")
                    {
                        // use-character-maps is read from its child elements, not from a value
                        // attribute.
                        checkNotDuplicate(local);
                        readCharacterMap(child);
                        continue;
                    }
                    if (!knownParameters.Contains(local))
                    {
                        throw invalid("unknown serialization parameter output:" + local);
                    }
                    key = local;
                }
                else if (child.getNamespaceUri().isEmpty())
                {
                    throw invalid("element " + local + " is in no namespace");
                }
                else
                {
                    key = "{" + child.getURI() + "}" + local;
                }
                // A second occurrence of the same parameter fails with SEPM0019.
                checkNotDuplicate(key);
                string value = child.getAttributeValue(NamespaceUri.NULL, "value");
                if (value == null)
                {
                    throw invalid("output:" + local + " has no value attribute");
                }
                // These values hold QNames, which are resolved now against this element's
                // namespace bindings because prefixes mean nothing later; a method is only
                // resolved when it has a prefix.
                if (key == "cdata-section-elements" || key == "suppress-indentation" || (key == "method" && value.Contains(":")))
                {
                    value = toClarkNames(value, child);
                }
                properties.setProperty(key, value);
            }
        }

        private void checkNotDuplicate(string key)
        {
            // Detection depends on the key already being in the properties; for use-character-maps
            // it is set by readCharacterMap.
            if (properties.getProperty(key) != null)
            {
                throw new XPathException("Serialization parameter " + key + " is specified more than once", "SEPM0019");
            }
        }

        private static XPathException invalid(string reason)
        {
            return new XPathException("Invalid serialization parameter document: " + reason, "SEPM0017");
        }

        /// <summary>The lexical QNames in a value, resolved against the element's namespaces, as Clark names (EQNames for method).</summary>
        private static string toClarkNames(string value, NodeInfo element)
        {
            List<string> names = new List<string>();
            // Values are split on whitespace with empty tokens dropped, so an all-whitespace value
            // gives an empty string.
            foreach (string tok in value.Split(new[] { ' ', '\t', '\r', '\n' }, global::System.StringSplitOptions.RemoveEmptyEntries))
            {
                StructuredQName q;
                try
                {
                    q = StructuredQName.fromLexicalQName(tok, true, 1, element.getAllNamespaces());
                }
                catch (XPathException e)
                {
                    // A QName that cannot be resolved is reported as an invalid parameter document
                    // (SEPM0017).
                    throw invalid(e.Message);
                }
                // Method values are stored as Q{uri}local EQNames, while element lists use
                // {uri}local Clark names.
                names.Add(element.getLocalPart() == "method" ? q.getEQName() : q.getClarkName());
            }
            return string.Join(" ", names);
        }

        private void readCharacterMap(NodeInfo element)
        {
            IntHashMap<string> map = new IntHashMap<string>();
            foreach (NodeInfo child in element.children())
            {
                if (child.getNodeKind() != Type.ELEMENT)
                {
                    continue;
                }
                if (!child.getNamespaceUri().Equals(OUTPUT) || child.getLocalPart() != "character-map")
                {
                    throw invalid("output:use-character-maps may contain only output:character-map elements");
                }
                string character = child.getAttributeValue(NamespaceUri.NULL, "character");
                string mapString = child.getAttributeValue(NamespaceUri.NULL, "map-string");
                // The character must be exactly one code point; a surrogate pair counts as one.
                if (character == null || mapString == null || StringView.of(character).length() != 1)
                {
                    throw invalid("output:character-map needs a single character and a map-string");
                }
                // Converts the whole code point, so a character outside the BMP is keyed by its
                // full value.
                int c = char.ConvertToUtf32(character, 0);
                if (map.get(c) != null)
                {
                    // A second entry for the same character fails with SEPM0018 instead of
                    // replacing the first.
                    throw new XPathException("Character map contains two entries for the character " + character, "SEPM0018");
                }
                map.put(c, mapString);
            }
            // Every map read here is registered under this one fixed name, and use-character-maps
            // refers to it.
            StructuredQName name = new StructuredQName("", OUTPUT, "use-character-maps");
            characterMaps = new CharacterMapIndex();
            characterMaps.putCharacterMap(name, new CharacterMap(name, map));
            properties.setProperty("use-character-maps", name.getClarkName());
        }

        /// <summary>The parameters read, with the character map if one was given.</summary>
        public SerializationProperties getSerializationProperties()
        {
            return new SerializationProperties(properties, characterMaps);
        }
    }
}
