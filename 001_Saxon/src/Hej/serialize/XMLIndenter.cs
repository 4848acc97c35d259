namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A filter in front of an XMLEmitter that adds newlines and indentation between elements
    /// (for indent="yes"). No whitespace is added inside mixed content, inside elements with
    /// xml:space="preserve", or inside elements named in suppress-indentation. Whitespace-only
    /// text is dropped where indentation replaces it.
    /// </summary>
    public class XMLIndenter : ProxyReceiver
    {
        /// <summary>
        /// Held as XMLEmitter so that setIndentForNextAttribute can be called; it is the same
        /// object as nextReceiver.
        /// </summary>
        private readonly XMLEmitter emitter;
        private int level;
        private bool afterStartTag;
        private bool afterEndTag;
        private bool allWhite = true;
        /// <summary>
        /// -1 means indentation is on. Otherwise this is the level of the outermost element with
        /// xml:space="preserve" or named in suppress-indentation. A nested suppressing element
        /// never overwrites it, because the check at 84 requires that nothing is suppressed yet.
        /// </summary>
        private int suppressedAtLevel = -1;
        /// <summary>
        /// One entry per open element, top of stack last. An entry becomes true once non-empty text
        /// appears directly in that element, and indentation then stops inside it.
        /// </summary>
        private readonly List<bool> mixed = new List<bool>();
        /// <summary>
        /// Whitespace-only text held back. It is dropped if indentation is written at this point,
        /// and written unchanged otherwise.
        /// </summary>
        private UnicodeBuilder pendingWhite;
        private ISet<string> suppressedElements = new global::System.Collections.Generic.HashSet<string>();

        public XMLIndenter(XMLEmitter next) : base(next)
        {
            emitter = next;
        }

        public override void setOutputProperties(Properties props)
        {
            suppressedElements = XMLEmitter.clarkNames(props.getProperty(SaxonOutputKeys.SUPPRESS_INDENTATION));
        }

        /// <summary>The number of spaces per level of indentation.</summary>
        protected internal virtual int getIndentation() => 3;

        /// <summary>The line length beyond which the attributes of a start tag go on separate lines.</summary>
        protected internal virtual int getLineLength() => 80;

        /// <summary>True if a blank line is to be written before the element.</summary>
        protected internal virtual bool isDoubleSpaced(NodeName name) => false;

        private bool isSuppressed() => suppressedAtLevel >= 0;

        private bool inMixed() => mixed.Count != 0 && mixed[mixed.Count - 1];

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // A newline is added only straight after a tag, comment or PI. It is never added after
            // text, inside mixed content or inside a suppressed element.
            if ((afterStartTag || afterEndTag) && !isSuppressed() && !inMixed())
            {
                pendingWhite = null;
                if (isDoubleSpaced(elemName))
                {
                    nextReceiver.characters(StringConstants.NEWLINE, location, ReceiverOption.NONE);
                }
                indent();
            }
            else
            {
                flushWhite();
            }
            // Example: at level 2 with indentation 3, start is 6. For <item a="x" bb="yy">, the
            // length is 6+4+1, plus 1+1+4 and 2+2+4, which is 25. The 4 covers the space, the "="
            // and two quotes. Over 80, the attributes are aligned at 6+4+2, just after "<item ".
            if (attributes.size() > 1 && !isSuppressed())
            {
                int start = level * getIndentation();
                int length = start + elemName.getDisplayName().Length + 1;
                foreach (AttributeInfo att in attributes)
                {
                    length += att.getNodeName().getDisplayName().Length + att.getValue().Length + 4;
                }
                if (length > getLineLength())
                {
                    emitter.setIndentForNextAttribute(start + elemName.getDisplayName().Length + 2);
                }
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            // Tested after the start tag is written, so the tag itself is still indented and only
            // its content is left alone.
            if (!isSuppressed() && ("preserve".Equals(attributes.get(NamespaceUri.XML, "space")?.getValue())
                || (suppressedElements.Count != 0 && suppressedElements.Contains(XMLEmitter.clarkName(elemName)))))
            {
                suppressedAtLevel = level;
            }
            level++;
            mixed.Add(false);
            afterStartTag = true;
            afterEndTag = false;
        }

        public override void endElement()
        {
            // Decremented first so that the end tag lines up with its start tag.
            level--;
            // Only after an end tag: an element holding nothing, or only whitespace, keeps its end
            // tag on the start tag's line.
            if (afterEndTag && !isSuppressed() && !inMixed())
            {
                pendingWhite = null;
                indent();
            }
            else
            {
                flushWhite();
            }
            // Popped after the decision above, which needs this element's own mixed flag.
            mixed.RemoveAt(mixed.Count - 1);
            nextReceiver.endElement();
            // Level is back to the value recorded at the start tag, so suppression ends once this
            // end tag is written.
            if (suppressedAtLevel == level)
            {
                suppressedAtLevel = -1;
            }
            afterStartTag = false;
            afterEndTag = true;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Whitespace outside the document element (level 0) is passed through at once. Text
            // with disabled escaping is not buffered, because flushWhite would write it without
            // that flag.
            if (level > 0 && Whitespace.isAllWhite(chars) && !ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                if (pendingWhite == null)
                {
                    pendingWhite = new UnicodeBuilder();
                }
                pendingWhite.append(chars);
                return;
            }
            flushWhite();
            // Empty text does not make content mixed. The count check covers text at level 0,
            // where no entry exists.
            if (chars.length() > 0 && mixed.Count != 0)
            {
                mixed[mixed.Count - 1] = true;
            }
            nextReceiver.characters(chars, locationId, properties);
            // After text the next tag gets no newline.
            afterStartTag = false;
            afterEndTag = false;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            indentBeforeLeaf();
            nextReceiver.comment(chars, locationId, properties);
            afterStartTag = false;
            // Comments and PIs count like end tags, so the next node starts on a new line.
            afterEndTag = true;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            indentBeforeLeaf();
            nextReceiver.processingInstruction(target, data, locationId, properties);
            afterStartTag = false;
            afterEndTag = true;
        }

        private void indentBeforeLeaf()
        {
            if ((afterStartTag || afterEndTag) && !isSuppressed() && !inMixed())
            {
                pendingWhite = null;
                indent();
            }
            else
            {
                flushWhite();
            }
        }

        private void flushWhite()
        {
            if (pendingWhite != null)
            {
                UnicodeString white = pendingWhite.toUnicodeString();
                pendingWhite = null;
                nextReceiver.characters(white, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
            }
        }

        private void indent()
        {
            nextReceiver.characters(StringView.of("\n" + new string(' ', level * getIndentation())), Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
        }
    }
}
