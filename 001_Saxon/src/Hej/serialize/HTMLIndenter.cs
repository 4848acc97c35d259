namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A filter that indents HTML or XHTML output: block-level elements start on new lines;
    /// inline elements and text are left on the line where they fall, and nothing is added inside
    /// elements whose whitespace is significant (pre, script, style, textarea, xmp, plaintext) or
    /// that are named in suppress-indentation.
    /// </summary>
    public class HTMLIndenter : ProxyReceiver
    {
        private static readonly ISet<string> inlineTags = new global::System.Collections.Generic.HashSet<string> {
            "a", "abbr", "acronym", "applet", "area", "audio", "b", "basefont", "bdi", "bdo", "big", "br", "button",
            "canvas", "cite", "code", "data", "datalist", "del", "dfn", "em", "embed", "font", "i", "iframe", "img",
            "input", "ins", "kbd", "label", "map", "mark", "math", "meter", "noscript", "object", "output",
            "picture", "progress", "q", "ruby", "s", "samp", "script", "select", "small", "span", "strike",
            "strong", "sub", "sup", "svg", "textarea", "time", "tt", "u", "var", "video", "wbr" };

        private static readonly ISet<string> formattedTags = new global::System.Collections.Generic.HashSet<string> {
            "pre", "script", "style", "textarea", "xmp", "plaintext" };

        private readonly string method;
        private int level;
        private bool afterStartTag;
        private bool afterEndTag;
        private int suppressedAtLevel = -1;
        private readonly List<bool> mixed = new List<bool>();
        private readonly List<bool> inlineStack = new List<bool>();
        private ISet<string> suppressedElements = new global::System.Collections.Generic.HashSet<string>();

        public HTMLIndenter(Receiver next, string method) : base(next)
        {
            this.method = method;
        }

        public override void setOutputProperties(Properties props)
        {
            suppressedElements = XMLEmitter.clarkNames(props.getProperty(SaxonOutputKeys.SUPPRESS_INDENTATION));
        }

        /// <summary>The number of spaces per level of indentation.</summary>
        protected internal virtual int getIndentation() => 3;

        /// <summary>The line length beyond which the attributes of a start tag go on separate lines.</summary>
        protected internal virtual int getLineLength() => 80;

        /// <summary>The lower-case local name if the element is an HTML element for this method, else null.</summary>
        private string htmlName(NodeName name)
        {
            if (method == "html")
            {
                // With the html method, no-namespace and XHTML-namespace elements count, and names
                // are compared in lower case. With xhtml, only the XHTML namespace counts and case
                // is kept.
                return name.getURI().Length == 0 || name.hasURI(NamespaceUri.XHTML) ? name.getLocalPart().ToLowerInvariant() : null;
            }
            return name.hasURI(NamespaceUri.XHTML) ? name.getLocalPart() : null;
        }

        /// <summary>
        /// Indentation needs a preceding tag, no enclosing suppressed element, and a current
        /// element without mixed content.
        /// </summary>
        private bool canIndent() => (afterStartTag || afterEndTag) && suppressedAtLevel < 0 && !(mixed.Count != 0 && mixed[mixed.Count - 1]);

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            string local = htmlName(elemName);
            bool inline = local != null && inlineTags.Contains(local);
            if (inline)
            {
                // An inline child makes its parent mixed, so nothing more is indented inside the
                // parent.
                if (mixed.Count != 0)
                {
                    mixed[mixed.Count - 1] = true;
                }
            }
            else if (canIndent())
            {
                indent();
            }
            if (attributes.size() > 1 && suppressedAtLevel < 0 && nextReceiver is XMLEmitter emitter)
            {
                // This estimates the width of the start tag: the indentation, '<' and the name,
                // then for each attribute a space, name, '=', two quotes and value. At level 2
                // with name div this is 6 + 3 + 1 = 10, and class="x" adds 5 + 1 + 4 = 10.
                int start = level * getIndentation();
                int length = start + elemName.getDisplayName().Length + 1;
                foreach (AttributeInfo att in attributes)
                {
                    length += att.getNodeName().getDisplayName().Length + att.getValue().Length + 4;
                }
                if (length > getLineLength())
                {
                    // Later attributes line up just after "<name ".
                    emitter.setIndentForNextAttribute(start + elemName.getDisplayName().Length + 2);
                }
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            // Only the outermost suppressed element is recorded. Nested ones leave
            // suppressedAtLevel unchanged.
            if (suppressedAtLevel < 0 && ((local != null && formattedTags.Contains(local))
                || (suppressedElements.Count != 0 && suppressedElements.Contains(XMLEmitter.clarkName(elemName)))))
            {
                suppressedAtLevel = level;
            }
            level++;
            mixed.Add(false);
            inlineStack.Add(inline);
            afterStartTag = true;
            afterEndTag = false;
        }

        public override void endElement()
        {
            // The level is decremented first, so the end tag aligns with its start tag and matches
            // the level stored for a suppressed element.
            level--;
            bool inline = inlineStack[inlineStack.Count - 1];
            // An end tag moves to a new line only when it follows a child's end tag, so an element
            // holding only text, or nothing, stays on one line.
            if (!inline && afterEndTag && canIndent())
            {
                indent();
            }
            mixed.RemoveAt(mixed.Count - 1);
            inlineStack.RemoveAt(inlineStack.Count - 1);
            nextReceiver.endElement();
            if (suppressedAtLevel == level)
            {
                suppressedAtLevel = -1;
            }
            afterStartTag = false;
            afterEndTag = true;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (suppressedAtLevel < 0 && Whitespace.isAllWhite(chars))
            {
                // Whitespace-only text is dropped where the indenter supplies its own, and kept in
                // mixed content. Inside a suppressed element it is passed through.
                if (level == 0 || !(mixed.Count != 0 && mixed[mixed.Count - 1]))
                {
                    return;
                }
            }
            else if (mixed.Count != 0)
            {
                // Any other text marks the current element mixed.
                mixed[mixed.Count - 1] = true;
            }
            nextReceiver.characters(chars, locationId, properties);
            afterStartTag = false;
            afterEndTag = false;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (canIndent())
            {
                indent();
            }
            nextReceiver.comment(chars, locationId, properties);
            afterStartTag = false;
            // A comment is treated like an end tag, so a following block element may start on a
            // new line.
            afterEndTag = true;
        }

        private void indent()
        {
            // Level 2 gives a newline and 6 spaces.
            nextReceiver.characters(StringView.of("\n" + new string(' ', level * getIndentation())), Loc.NONE, ReceiverOption.NONE);
        }
    }
}
