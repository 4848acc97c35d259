namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:output: serialization properties of the principal result (unnamed) or of a named
    /// output definition; the declarations of one name combine, those of higher import precedence winning.
    /// </summary>
    public class XSLOutput : StyleElement
    {
        /// <summary>
        /// Boolean properties are stored as yes or no, whichever boolean spelling the stylesheet
        /// used.
        /// </summary>
        private static readonly HashSet<string> booleanProperties = new HashSet<string> {
            "byte-order-mark", "escape-uri-attributes", "include-content-type", "indent", "omit-xml-declaration", "undeclare-prefixes", "allow-duplicate-names", "build-tree"
        };

        private static readonly HashSet<string> otherProperties = new HashSet<string> {
            "method", "version", "encoding", "standalone", "doctype-public", "doctype-system", "cdata-section-elements", "media-type", "use-character-maps",
            "normalization-form", "html-version", "item-separator", "json-node-output-method", "parameter-document", "suppress-indentation"
        };

        public override bool isDeclaration() => true;

        /// <summary>Read serialization attributes of an element (xsl:output or xsl:result-document) into properties, QName values in Clark form (a method as an EQName).</summary>
        public static void readProperties(StyleElement element, AttributeInfo att, Properties props)
        {
            string name = att.getNodeName().getLocalPart();
            string value = Whitespace.trim(att.getValue());
            if (booleanProperties.Contains(name))
            {
                value = element.processBooleanAttribute(name, value) ? "yes" : "no";
            }
            else if (name == "standalone" && value != "omit")
            {
                value = element.processBooleanAttribute(name, value) ? "yes" : "no";
            }
            else if (name == "method" && value.Contains(":") || name == "cdata-section-elements" || name == "use-character-maps" || name == "suppress-indentation")
            {
                List<string> names = new List<string>();
                foreach (string s in value.Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                {
                    // Character map and method names go through makeQName with XTSE1570; the other
                    // lists resolve against all the element's in-scope namespaces.
                    StructuredQName qn = name == "use-character-maps" || name == "method" ? element.makeQName(s, "XTSE1570", name)
                        : StructuredQName.fromLexicalQName(s, true, 1, element.getAllNamespaces());
                    // A method is stored as an EQName, the other names as Clark names, and the
                    // list is joined with single spaces.
                    names.Add(name == "method" ? qn.getEQName() : qn.getClarkName());
                }
                value = string.Join(" ", names);
            }
            else if (name == "method" && value != "xml" && value != "html" && value != "xhtml" && value != "text" && value != "json" && value != "adaptive")
            {
                element.compileError("Invalid serialization method " + value, "XTSE1570");
            }
            props.setProperty(name, value);
        }

        public static bool isSerializationProperty(string name) => booleanProperties.Contains(name) || otherProperties.Contains(name);

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                if (!(n.hasURI(NamespaceUri.NULL) && (n.getLocalPart() == "name" || isSerializationProperty(n.getLocalPart()))))
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            // All declarations with the same name share one properties object; no name means the
            // unnamed output definition.
            Properties props = getPackageData().obtainNamedOutputProperties(name == null ? null : makeQName(name, "XTSE0280", "name"));
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && isSerializationProperty(att.getNodeName().getLocalPart()))
                {
                    readProperties(this, att, props);
                }
                else if (att.getNodeName().hasURI(NamespaceUri.SAXON))
                {
                    // an extension parameter, as the serializer factory checks (and licenses) it
                    string key = att.getNodeName().getStructuredQName().getClarkName();
                    try
                    {
                        props.setProperty(key, getConfiguration().getSerializerFactory().checkOutputProperty(key, att.getValue()));
                    }
                    catch (trans.XPathException e)
                    {
                        // A value the serializer factory rejects becomes a compile error and is
                        // not stored.
                        compileError(e);
                    }
                }
            }
        }
    }
}
