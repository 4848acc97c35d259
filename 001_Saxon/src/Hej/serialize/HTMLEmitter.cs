namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Ejava.util;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The html output method: no XML declaration, void elements without end tags, minimized
    /// boolean attributes, no escaping inside script and style, %-escaping of non-ASCII
    /// characters in URI attributes, and HTML rules for escaping text and attribute values.
    /// Subclasses give the rules of a particular HTML version.
    /// </summary>
    public abstract class HTMLEmitter : XMLEmitter
    {
        private static readonly ISet<string> booleanAttributes = new global::System.Collections.Generic.HashSet<string> {
            "checked", "compact", "declare", "defer", "disabled", "ismap", "multiple", "nohref", "noresize",
            "noshade", "nowrap", "readonly", "selected", "allowfullscreen", "async", "autofocus", "autoplay",
            "controls", "default", "formnovalidate", "hidden", "inert", "itemscope", "loop", "muted",
            "novalidate", "open", "playsinline", "required", "reversed" };

        private static readonly ISet<string> uriAttributes = new global::System.Collections.Generic.HashSet<string> {
            "a@href", "a@name", "applet@codebase", "area@href", "base@href", "blockquote@cite", "body@background",
            "del@cite", "form@action", "frame@longdesc", "frame@src", "head@profile", "iframe@longdesc",
            "iframe@src", "img@longdesc", "img@src", "img@usemap", "input@src", "input@usemap", "ins@cite",
            "link@href", "object@archive", "object@classid", "object@codebase", "object@data", "object@usemap",
            "q@cite", "script@for", "script@src" };

        private bool escapeURIAttributes = true;
        private int inScript;
        private readonly List<NodeName> nameStack = new List<NodeName>();

        /// <summary>True for the void elements of this HTML version (lower-case local name).</summary>
        protected abstract bool isEmptyTag(string localName);

        /// <summary>True if the element is to be serialized by the HTML rules rather than the XML rules.</summary>
        protected abstract bool isHTMLElement(NodeName name);

        /// <summary>Writes the document type declaration used when no doctype-system or doctype-public is given.</summary>
        protected abstract void writeDocTypeWithNullSystemId(NodeName name);

        public override void setOutputProperties(Properties details)
        {
            base.setOutputProperties(details);
            // Escaping stays on unless the property is exactly "no" after trimming, so an absent
            // property means yes.
            escapeURIAttributes = !"no".Equals(Whitespace.trim(details.getProperty(SaxonOutputKeys.ESCAPE_URI_ATTRIBUTES)));
        }

        protected override void openDocument()
        {
            // The document is marked started without writing an XML declaration.
            started = true;
        }

        protected override void writeDocTypeIfRequested(NodeName name)
        {
            string systemId = outputProperties.getProperty(SaxonOutputKeys.DOCTYPE_SYSTEM);
            string publicId = outputProperties.getProperty(SaxonOutputKeys.DOCTYPE_PUBLIC);
            if (systemId == null && publicId == null)
            {
                writeDocTypeWithNullSystemId(name);
            }
            else
            {
                // Once either identifier is given, the declaration names html. The other
                // identifier may be null.
                writeDocType("html", systemId, publicId);
            }
        }

        private static string lower(NodeName name) => name.getLocalPart().ToLowerInvariant();

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // The name is pushed after the start tag is written, and popped only after
            // base.endElement. emptyElementTagCloser reads the top of nameStack while the base
            // class closes the tag.
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            nameStack.Add(elemName);
            // inScript counts open HTML script and style elements. endElement repeats the same
            // test so the count stays balanced.
            if (isHTMLElement(elemName))
            {
                string local = lower(elemName);
                if (local == "script" || local == "style")
                {
                    inScript++;
                }
            }
        }

        public override void endElement()
        {
            // The name, its HTML status and its lower-case form are taken before base.endElement,
            // which may call emptyElementTagCloser on this same stack entry.
            NodeName name = nameStack[nameStack.Count - 1];
            bool html = isHTMLElement(name);
            string local = lower(name);
            base.endElement();
            nameStack.RemoveAt(nameStack.Count - 1);
            if (html && (local == "script" || local == "style"))
            {
                inScript--;
            }
        }

        protected override string emptyElementTagCloser(string displayName)
        {
            NodeName name = nameStack[nameStack.Count - 1];
            if (!isHTMLElement(name))
            {
                return foreignEmptyElementTagCloser(displayName);
            }
            // Void elements get no end tag, as in <br>. Any other empty HTML element gets one, as
            // in <p></p>.
            return isEmptyTag(lower(name)) ? ">" : "></" + displayName + ">";
        }

        /// <summary>What closes the start tag of an empty element that is not an HTML element.</summary>
        protected abstract string foreignEmptyElementTagCloser(string displayName);

        protected override void writeAttribute(NodeName elCode, string attname, UnicodeString value, int properties)
        {
            // Only unprefixed attributes of HTML elements get HTML treatment. The rest go straight
            // to the XML rules.
            if (isHTMLElement(elCode) && attname.IndexOf(':') < 0)
            {
                string attLower = attname.ToLowerInvariant();
                // The attribute is minimized only when its value repeats the name, ignoring case:
                // checked="Checked" is written as checked.
                if (booleanAttributes.Contains(attLower) && value.ToString().Equals(attname, global::System.StringComparison.OrdinalIgnoreCase))
                {
                    writer.write(attname);
                    return;
                }
                // The lookup key is the lower-case element@attribute, for example a@href.
                if (escapeURIAttributes && uriAttributes.Contains(lower(elCode) + "@" + attLower))
                {
                    value = StringView.of(escapeURL(value.ToString()));
                }
            }
            base.writeAttribute(elCode, attname, value, properties);
        }

        /// <summary>Escapes the non-ASCII characters of a URI as %HH octets of their UTF-8 encoding.</summary>
        private static string escapeURL(string url)
        {
            StringBuilder sb = new StringBuilder(url.Length);
            for (int i = 0; i < url.Length; i++)
            {
                char ch = url[i];
                // Characters from 0x7F upward, including DEL, are escaped. ASCII below it,
                // including spaces, is kept.
                if (ch < 0x7F)
                {
                    sb.Append(ch);
                }
                else
                {
                    // A high surrogate with a following character is taken as a pair, giving the
                    // four UTF-8 bytes of one code point. A single é gives %C3%A9.
                    int len = char.IsHighSurrogate(ch) && i + 1 < url.Length ? 2 : 1;
                    foreach (byte b in Encoding.UTF8.GetBytes(url.Substring(i, len)))
                    {
                        sb.Append('%').Append(b.ToString("X2"));
                    }
                    // This skips the low surrogate already encoded.
                    i += len - 1;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// HTML processing instructions end with &gt; rather than ?&gt;.
        /// </summary>
        protected override string piCloser() => ">";

        protected internal override void writeEscape(UnicodeString chars, bool inAttribute)
        {
            // Text of script and style is written without escaping. Zero characters only toggle
            // character-map runs and are dropped. Outside such runs, a character the encoding
            // cannot hold is an error, since no reference may be written here.
            if (!inAttribute && inScript > 0)
            {
                bool marker = false;
                for (long i = 0; i < chars.length(); i++)
                {
                    int c = chars.codePointAt(i);
                    if (c == 0)
                    {
                        marker = !marker;
                    }
                    else if (!marker && isUnencodable(c))
                    {
                        throw new Saxon.Hej.trans.XPathException("Character x" + c.ToString("X") + " is not available in the chosen encoding, and cannot be written in a script or style element", "SERE0008");
                    }
                    else
                    {
                        writer.writeCodePoint(c);
                    }
                }
                return;
            }
            bool disabled = false;
            for (long i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                // Zero characters bound text from a character map. They are never written, and the
                // text between them is copied unescaped.
                if (c == 0)
                {
                    disabled = !disabled;
                }
                else if (disabled)
                {
                    writer.writeCodePoint(c);
                }
                else if (c == '&')
                {
                    // In attribute values, & before { is left as it is. Everywhere else it becomes
                    // &amp;.
                    writer.write(inAttribute && i + 1 < chars.length() && chars.codePointAt(i + 1) == '{' ? "&" : "&amp;");
                }
                else if (c == '<')
                {
                    // < is left unescaped inside attribute values.
                    writer.write(inAttribute ? "<" : "&lt;");
                }
                else if (c == '>')
                {
                    writer.write("&gt;");
                }
                else if (c == '"')
                {
                    writer.write(inAttribute ? "&quot;" : "\"");
                }
                else if (c == 0xA0)
                {
                    writer.write("&nbsp;");
                }
                else if (c == '\r')
                {
                    // CR is written as a reference so a parser's line-end normalization does not
                    // turn it into a newline.
                    writer.write("&#xD;");
                }
                else if (c == '\n' || c == '\t')
                {
                    writer.writeCodePoint(c);
                }
                else if (isUnencodable(c))
                {
                    // The generator chooses between named, decimal and hexadecimal forms.
                    characterReferenceGenerator.outputCharacterReference(c, writer);
                }
                else
                {
                    writer.writeCodePoint(c);
                }
            }
        }
    }
}
