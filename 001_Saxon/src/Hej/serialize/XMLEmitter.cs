namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An Emitter for the xml output method: writes the events as XML markup, escaping special
    /// characters, declaring namespaces, and writing the XML declaration and document type
    /// declaration as the output properties ask.
    /// </summary>
    public class XMLEmitter : Emitter
    {
        protected bool started;
        protected bool startedElement;
        protected bool openStartTag;
        protected bool indenting;
        protected bool escapeNonAscii;
        protected CharacterReferenceGenerator characterReferenceGenerator = HexCharacterReferenceGenerator.THE_INSTANCE;
        /// <summary>
        /// elementStack, namespaceStack and cdataStack grow and shrink together, one entry per open
        /// element.
        /// </summary>
        protected readonly List<string> elementStack = new List<string>();
        private readonly List<NamespaceMap> namespaceStack = new List<NamespaceMap>();
        private readonly List<bool> cdataStack = new List<bool>();
        private ISet<string> cdataElements = new global::System.Collections.Generic.HashSet<string>();
        private bool undeclarePrefixes;
        private bool canonical;
        /// <summary>
        /// Indent for the attributes of the next start tag only; -1 means everything stays on one
        /// line.
        /// </summary>
        private int indentForNextAttribute = -1;

        public override void setOutputProperties(Properties details)
        {
            base.setOutputProperties(details);
            indenting = "yes".Equals(Whitespace.trim(details.getProperty(SaxonOutputKeys.INDENT)));
            undeclarePrefixes = "yes".Equals(Whitespace.trim(details.getProperty(SaxonOutputKeys.UNDECLARE_PREFIXES)));
            // canonical needs the exact value "yes", without the trimming applied to indent.
            canonical = "yes".Equals(details.getProperty(SaxonOutputKeys.CANONICAL));
            cdataElements = clarkNames(details.getProperty(SaxonOutputKeys.CDATA_SECTION_ELEMENTS));
        }

        /// <summary>The names in a whitespace-separated list of EQNames or Clark names, in Clark notation.</summary>
        internal static ISet<string> clarkNames(string list)
        {
            ISet<string> names = new global::System.Collections.Generic.HashSet<string>();
            if (list != null)
            {
                foreach (string tok in list.Split(new[] { ' ', '\t', '\r', '\n' }, global::System.StringSplitOptions.RemoveEmptyEntries))
                {
                    // A Q{uri}local token loses its leading Q, so both forms end up as {uri}local.
                    names.Add(tok.StartsWith("Q{") ? tok.Substring(1) : tok);
                }
            }
            return names;
        }

        internal static string clarkName(NodeName name)
        {
            string uri = name.getURI();
            return uri.Length == 0 ? name.getLocalPart() : "{" + uri + "}" + name.getLocalPart();
        }

        public void setEscapeNonAscii(bool escape)
        {
            escapeNonAscii = escape;
        }

        public void setCharacterReferenceGenerator(CharacterReferenceGenerator generator)
        {
            characterReferenceGenerator = generator;
        }

        /// <summary>
        /// Asks for the attributes after the first in the next start tag to be written each on a new
        /// line, indented by the given number of spaces.
        /// </summary>
        public void setIndentForNextAttribute(int indent)
        {
            indentForNextAttribute = indent;
        }

        public override void open()
        {
            base.open();
            if (writer == null)
            {
                throw new XPathException("No writer supplied for serialized output", "SXRD0004");
            }
            // When no character set has been set up yet, the stored output properties are applied
            // before anything is written.
            if (characterSet == null)
            {
                setOutputProperties(outputProperties);
            }
        }

        public override void startDocument(int properties)
        {
        }

        public override void endDocument()
        {
        }

        public override void close()
        {
            // Output that contained nothing still gets its XML declaration.
            if (!started)
            {
                openDocument();
            }
            base.close();
        }

        /// <summary>Called before the first output: writes the XML declaration.</summary>
        protected virtual void openDocument()
        {
            started = true;
            writeDeclaration();
        }

        protected virtual void writeDeclaration()
        {
            string omit = Whitespace.trim(outputProperties.getProperty(SaxonOutputKeys.OMIT_XML_DECLARATION));
            string standalone = Whitespace.trim(outputProperties.getProperty(SaxonOutputKeys.STANDALONE));
            // standalone="omit" is treated the same as not giving standalone at all.
            if (standalone == "omit")
            {
                standalone = null;
            }
            // Canonical output never has a declaration, and the standalone/omit conflict is not
            // checked in that case.
            if (canonical)
            {
                return;
            }
            // Omitting the declaration while asking for standalone is an error (SEPM0009).
            if ("yes".Equals(omit))
            {
                if (standalone != null)
                {
                    throw new XPathException("Values of 'standalone' and 'omit-xml-declaration' conflict", "SEPM0009");
                }
                return;
            }
            // Defaults are version 1.0 and UTF-8, so the smallest declaration is <?xml
            // version="1.0" encoding="UTF-8"?>.
            string version = outputProperties.getProperty(SaxonOutputKeys.VERSION) ?? "1.0";
            string encoding = outputProperties.getProperty(SaxonOutputKeys.ENCODING) ?? "UTF-8";
            writer.write("<?xml version=\"" + version + "\" encoding=\"" + encoding + "\"");
            if (standalone != null)
            {
                writer.write(" standalone=\"" + standalone + "\"");
            }
            writer.write("?>");
            if (indenting)
            {
                writer.writeCodePoint('\n');
            }
        }

        /// <summary>Called at the first start tag: writes the document type declaration if one is asked for.</summary>
        protected virtual void writeDocTypeIfRequested(NodeName name)
        {
            string systemId = outputProperties.getProperty(SaxonOutputKeys.DOCTYPE_SYSTEM);
            // Called only when doctype-system is set, so a doctype-public on its own produces no
            // DOCTYPE here.
            if (systemId != null)
            {
                writeDocType(name.getDisplayName(), systemId, outputProperties.getProperty(SaxonOutputKeys.DOCTYPE_PUBLIC));
            }
        }

        protected void writeDocType(string type, string systemId, string publicId)
        {
            writer.write("<!DOCTYPE " + type);
            // A public id is written after PUBLIC, followed by the system id when there is one; a
            // system id on its own is written after SYSTEM.
            if (publicId != null)
            {
                writer.write(" PUBLIC \"" + publicId + "\"");
                if (systemId != null)
                {
                    writer.write(" \"" + systemId + "\"");
                }
            }
            else if (systemId != null)
            {
                writer.write(" SYSTEM \"" + systemId + "\"");
            }
            writer.write(">\n");
        }

        protected void closeStartTag()
        {
            // The closing ">" is held back until content arrives, so an element that gets no
            // content can be closed as an empty tag.
            if (openStartTag)
            {
                writer.writeCodePoint('>');
                openStartTag = false;
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            if (!started)
            {
                openDocument();
            }
            // The DOCTYPE is written once, before the first start tag, and uses that element's
            // name.
            if (!startedElement)
            {
                startedElement = true;
                writeDocTypeIfRequested(elemName);
            }
            closeStartTag();
            string displayName = elemName.getDisplayName();
            writer.writeCodePoint('<');
            writer.write(displayName);
            NamespaceMap parent = namespaceStack.Count == 0 ? NamespaceMap.emptyMap() : namespaceStack[namespaceStack.Count - 1];
            // Taken and reset right away, so the indent applies to this start tag and no later
            // one.
            int attIndent = indentForNextAttribute;
            indentForNextAttribute = -1;
            bool first = true;
            foreach (NamespaceBinding ns in namespaces)
            {
                // Only bindings that differ from the parent's are written, so a namespace
                // inherited unchanged is not declared again.
                if (!ns.getNamespaceUri().Equals(parent.getNamespaceUri(ns.getPrefix())))
                {
                    writeSeparator(ref first, attIndent);
                    writeNamespace(ns.getPrefix(), ns.getNamespaceUri().ToString());
                }
            }
            // The parent had a default namespace and this element has none, so the default is
            // undeclared with xmlns="".
            if (namespaces.getNamespaceUri("") == null && parent.getNamespaceUri("") != null)
            {
                writeSeparator(ref first, attIndent);
                writeNamespace("", "");
            }
            if (undeclarePrefixes)
            {
                IEnumerator<string> prefixes = parent.iteratePrefixes();
                while (prefixes.MoveNext())
                {
                    string p = prefixes.Current;
                    // Each prefixed binding the parent had that this element lacks is undeclared
                    // as xmlns:p="".
                    if (p.Length != 0 && namespaces.getNamespaceUri(p) == null)
                    {
                        writeSeparator(ref first, attIndent);
                        writeNamespace(p, "");
                    }
                }
            }
            foreach (AttributeInfo att in attributes)
            {
                writeSeparator(ref first, attIndent);
                writeAttribute(elemName, att.getNodeName().getDisplayName(), StringView.of(att.getValue()), att.getProperties());
            }
            openStartTag = true;
            elementStack.Add(displayName);
            namespaceStack.Add(namespaces);
            // Each open element records whether its text goes in CDATA sections; only its own text
            // is affected, not its children's.
            cdataStack.Add(cdataElements.Count != 0 && cdataElements.Contains(clarkName(elemName)));
        }

        private void writeSeparator(ref bool first, int indent)
        {
            // The first item always gets a single space. With indent 4, each later item starts on
            // a new line after four spaces.
            if (indent >= 0 && !first)
            {
                writer.writeCodePoint('\n');
                writer.write(new string(' ', indent));
            }
            else
            {
                writer.writeCodePoint(' ');
            }
            first = false;
        }

        private void writeNamespace(string prefix, string uri)
        {
            writer.write(prefix.Length == 0 ? "xmlns" : "xmlns:" + prefix);
            writer.write("=\"");
            writeEscape(StringView.of(uri), true);
            writer.writeCodePoint('"');
        }

        /// <summary>Writes one attribute (without the preceding space).</summary>
        protected virtual void writeAttribute(NodeName elCode, string attname, UnicodeString value, int properties)
        {
            writer.write(attname);
            writer.write("=\"");
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                writer.write(value.ToString());
            }
            else
            {
                writeEscape(value, true);
            }
            writer.writeCodePoint('"');
        }

        public override void endElement()
        {
            int top = elementStack.Count - 1;
            string displayName = elementStack[top];
            // An element with no content closes its still-open start tag as an empty tag instead
            // of writing an end tag.
            if (openStartTag)
            {
                writer.write(emptyElementTagCloser(displayName));
                openStartTag = false;
            }
            else
            {
                writeEndTag(displayName);
            }
            elementStack.RemoveAt(top);
            namespaceStack.RemoveAt(top);
            cdataStack.RemoveAt(top);
        }

        protected void writeEndTag(string displayName)
        {
            writer.write("</");
            writer.write(displayName);
            writer.writeCodePoint('>');
        }

        /// <summary>What closes a start tag of an element that turns out to have no content (an end tag in canonical output).</summary>
        protected virtual string emptyElementTagCloser(string displayName)
        {
            return canonical ? "></" + displayName + ">" : "/>";
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (!started)
            {
                openDocument();
            }
            closeStartTag();
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                writer.write(chars.ToString());
            }
            else if (cdataStack.Count != 0 && cdataStack[cdataStack.Count - 1])
            {
                writeCdata(chars);
            }
            else
            {
                writeEscape(chars, false);
            }
        }

        private void writeCdata(UnicodeString chars)
        {
            // An empty string yields no <![CDATA[]]> at all.
            if (chars.length() == 0)
            {
                return;
            }
            string s = chars.ToString();
            writer.write("<![CDATA[");
            for (int i = 0; i < s.Length; i++)
            {
                // For a surrogate pair the loop also steps past the low surrogate, so each code
                // point is read once.
                int c = char.ConvertToUtf32(s, i);
                if (c > 0xFFFF)
                {
                    i++;
                }
                if (c == 0)
                {
                    continue;
                }
                // "]]>" cannot appear inside a CDATA section, so the section is split between "]]"
                // and ">"; for example a]]>b becomes <![CDATA[a]]]]><![CDATA[>b]]>.
                if (c == ']' && string.CompareOrdinal(s, i, "]]>", 0, 3) == 0)
                {
                    writer.write("]]]]><![CDATA[>");
                    i += 2;
                }
                else if (isUnencodable(c))
                {
                    writer.write("]]>");
                    characterReferenceGenerator.outputCharacterReference(c, writer);
                    writer.write("<![CDATA[");
                }
                else
                {
                    writer.writeCodePoint(c);
                }
            }
            writer.write("]]>");
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (!started)
            {
                openDocument();
            }
            closeStartTag();
            // Comments and processing instructions cannot hold character references, so an
            // unencodable character fails with SERE0008.
            checkEncodable(chars, "comment");
            writer.write("<!--");
            writer.write(chars.ToString());
            writer.write("-->");
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (!started)
            {
                openDocument();
            }
            closeStartTag();
            checkEncodable(data, "processing instruction");
            writer.write("<?");
            writer.write(target);
            // The space after the target is written only when there is data; an empty PI is
            // written as <?target?>.
            if (data.length() > 0)
            {
                writer.writeCodePoint(' ');
                writer.write(data.ToString());
            }
            writer.write(piCloser());
        }

        protected virtual string piCloser() => "?>";

        protected void checkEncodable(UnicodeString chars, string where)
        {
            for (long i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                if (!characterSet.inCharset(c))
                {
                    // The code point appears in hex, so U+00E9 is reported as "xE9".
                    throw new XPathException("Character x" + c.ToString("X") + " is not available in the chosen encoding, and cannot be written in a " + where, "SERE0008");
                }
            }
        }

        /// <summary>True if the character must be written as a character reference.</summary>
        protected bool isUnencodable(int c)
        {
            // Escaped are C1 controls 0x7F to 0x9F, U+2028, C0 controls other than tab, LF and CR,
            // anything above 0x7F when escapeNonAscii is set, and anything outside the encoding.
            return (c >= 0x7F && c <= 0x9F) || c == 0x2028 || (c < 0x20 && c != '\t' && c != '\n' && c != '\r')
                || (escapeNonAscii && c > 0x7F) || !characterSet.inCharset(c);
        }

        /// <summary>
        /// Writes text or an attribute value, escaping special characters. A zero character switches
        /// escaping off until the next zero character (used for the output of character maps).
        /// </summary>
        protected internal virtual void writeEscape(UnicodeString chars, bool inAttribute)
        {
            // Zero code points are never written; each one toggles unescaped output for the
            // characters that follow it.
            bool disabled = false;
            for (long i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                if (c == 0)
                {
                    disabled = !disabled;
                }
                else if (disabled)
                {
                    writer.writeCodePoint(c);
                }
                else
                {
                    switch (c)
                    {
                        case '<':
                            writer.write("&lt;");
                            break;
                        case '>':
                            writer.write("&gt;");
                            break;
                        case '&':
                            writer.write("&amp;");
                            break;
                        case '"':
                            writer.write(inAttribute ? "&quot;" : "\"");
                            break;
                        // CR is always written as a reference, because a literal CR would be
                        // turned into a newline when the output is read back.
                        case '\r':
                            writer.write("&#xD;");
                            break;
                        // In attribute values, a literal LF or tab would become a space under
                        // attribute-value normalization, so they are written as references there.
                        case '\n':
                            writer.write(inAttribute ? "&#xA;" : "\n");
                            break;
                        case '\t':
                            writer.write(inAttribute ? "&#x9;" : "\t");
                            break;
                        default:
                            if (isUnencodable(c))
                            {
                                characterReferenceGenerator.outputCharacterReference(c, writer);
                            }
                            else
                            {
                                writer.writeCodePoint(c);
                            }
                            break;
                    }
                }
            }
        }
    }
}
