namespace Saxon.Hej.ma.json
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Turns the events of the XML representation of JSON (the fn: elements map, array, string, number,
    /// boolean and null) into JSON text, written to a string consumer on close, as xml-to-json does
    /// (F&amp;O 3.1 section 17.5.4). Input outside that representation is FOJS0006; a bad escape sequence in a
    /// string or key marked as escaped is FOJS0007.
    /// </summary>
    public class JsonReceiver : SequenceReceiver
    {
        /// <summary>
        /// One per open element. text gathers the content of string, number, boolean and null;
        /// members counts children written, for commas; keys exists only for a map.
        /// </summary>
        private sealed class Frame
        {
            public string name;
            public bool escaped;
            public readonly StringBuilder text = new StringBuilder();
            public int members;
            public HashSet<string> keys;
        }

        private readonly XPathContext context;
        private readonly UniStringConsumer output;
        private readonly StringBuilder json = new StringBuilder();
        private readonly Stack<Frame> stack = new Stack<Frame>();
        private bool indenting;
        /// <summary>
        /// Set once the outermost element closes; any later top-level element is then rejected.
        /// </summary>
        private bool done;

        public JsonReceiver(PipelineConfiguration pipe, XPathContext context, UniStringConsumer output) : base(pipe)
        {
            this.context = context;
            this.output = output;
        }

        public void setIndenting(bool indenting)
        {
            this.indenting = indenting;
        }

        private XPathException invalid(string message) => new XPathException("xml-to-json: " + message, "FOJS0006", context);

        /// <summary>
        /// Null when s is not an xs:boolean, so callers can report their own error.
        /// </summary>
        private static bool? parseBoolean(string s) => BooleanValue.fromString(StringView.of(s)) is BooleanValue b ? b.getBooleanValue() : null;

        /// <summary>
        /// Document nodes add nothing; only element events shape the output.
        /// </summary>
        public override void startDocument(int properties)
        {
        }

        public override void endDocument()
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            string name = elemName.getLocalPart();
            Frame parent = stack.Count == 0 ? null : stack.Peek();
            if (!elemName.hasURI(NamespaceUri.FN) || System.Array.IndexOf(new[] { "map", "array", "string", "number", "boolean", "null" }, name) < 0)
            {
                throw invalid("unexpected element " + elemName.getDisplayName());
            }
            // At the top only one element is allowed. Below it, only map and array may contain
            // elements.
            if (parent == null ? done : parent.name != "map" && parent.name != "array")
            {
                throw invalid("element " + name + " is not allowed here");
            }
            string key = null;
            bool escaped = false, escapedKey = false;
            // Attributes in other namespaces are ignored. An fn-namespace attribute is always
            // rejected, since key needs no namespace and flag is null for it.
            foreach (AttributeInfo att in attributes)
            {
                string local = att.getNodeName().getLocalPart();
                bool noNamespace = att.getNodeName().hasURI(NamespaceUri.NULL);
                if (noNamespace || att.getNodeName().hasURI(NamespaceUri.FN))
                {
                    bool? flag = noNamespace ? parseBoolean(att.getValue()) : null;
                    if (local == "key" && noNamespace && parent?.name == "map")
                    {
                        key = att.getValue();
                    }
                    else if (local == "escaped-key" && flag != null && parent?.name == "map")
                    {
                        escapedKey = flag.Value;
                    }
                    else if (local == "escaped" && flag != null && name == "string")
                    {
                        escaped = flag.Value;
                    }
                    else
                    {
                        throw invalid("attribute " + att.getNodeName().getDisplayName() + "=\"" + att.getValue() + "\" is not allowed on " + name);
                    }
                }
            }
            if (parent != null)
            {
                // The separator and indentation come before the key.
                separate(parent);
                if (parent.name == "map")
                {
                    if (key == null)
                    {
                        throw invalid("a child of map has no key attribute");
                    }
                    if (!parent.keys.Add(escapedKey ? unescape(key) : key))
                    {
                        throw invalid("duplicate key " + key + " in map");
                    }
                    writeString(key, escapedKey);
                    json.Append(indenting ? " : " : ":");
                }
            }
            // Pushed after separate, so at that call stack.Count is the parent's depth: a child of
            // the outer map is indented 2 spaces.
            Frame frame = new Frame { name = name, escaped = escaped, keys = name == "map" ? new HashSet<string>() : null };
            stack.Push(frame);
            if (name == "map" || name == "array")
            {
                json.Append(name == "map" ? '{' : '[');
            }
        }

        private void separate(Frame parent)
        {
            // Post-increment: a comma goes before every member but the first.
            if (parent.members++ > 0)
            {
                json.Append(',');
            }
            if (indenting)
            {
                json.Append('\n').Append(' ', stack.Count * 2);
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            Frame top = stack.Count == 0 ? null : stack.Peek();
            // Whitespace between elements is ignored; any other text there is FOJS0006.
            if (top == null || top.name == "map" || top.name == "array")
            {
                if (!Whitespace.isAllWhite(chars))
                {
                    throw invalid("text \"" + chars + "\" is not allowed " + (top == null ? "outside the elements" : "in " + top.name));
                }
            }
            else
            {
                // Content may come in several events; it is only interpreted at endElement.
                top.text.Append(chars.ToString());
            }
        }

        public override void endElement()
        {
            Frame f = stack.Pop();
            string text = f.text.ToString();
            switch (f.name)
            {
                case "map":
                case "array":
                    // An empty map or array stays "{}" or "[]" on one line.
                    if (indenting && f.members > 0)
                    {
                        json.Append('\n').Append(' ', stack.Count * 2);
                    }
                    json.Append(f.name == "map" ? '}' : ']');
                    break;
                case "string":
                    writeString(text, f.escaped);
                    break;
                case "number":
                    double d;
                    try
                    {
                        // Read as xs:double and written in its XPath string form, so "01.50" comes
                        // out as 1.5.
                        d = StringToDouble.getInstance().stringToNumber(StringView.of(text));
                    }
                    catch (System.Exception)
                    {
                        throw invalid("invalid number \"" + text + "\"");
                    }
                    if (double.IsNaN(d) || double.IsInfinity(d))
                    {
                        throw invalid("the number " + text + " cannot be written in JSON");
                    }
                    json.Append(new DoubleValue(d).getStringValue());
                    break;
                case "boolean":
                    bool? b = parseBoolean(text);
                    // (b ?? throw) binds before ?:, so an invalid boolean throws before either
                    // word is chosen.
                    json.Append(b ?? throw invalid("invalid boolean \"" + text + "\"") ? "true" : "false");
                    break;
                default:
                    // The null element: whitespace content is allowed.
                    if (!Whitespace.isAllWhite(StringView.of(text)))
                    {
                        throw invalid("null element has content");
                    }
                    json.Append("null");
                    break;
            }
            done = stack.Count == 0;
        }

        /// <summary>
        /// Writes a string in quotes. Quotation marks, control characters (as \b, \f, \n, \r, \t or \uHHHH,
        /// with x7F-x9F too) and solidus are escaped; a backslash is escaped unless the string is marked as
        /// escaped, where it must start a valid JSON escape sequence, copied as it is (FOJS0007 otherwise).
        /// </summary>
        private void writeString(string s, bool escaped)
        {
            json.Append('"');
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // In an escaped string a backslash must start a valid escape, copied unchanged. An
                // unescaped quote is still escaped by the else branch.
                if (c == '\\' && escaped)
                {
                    int length = escapeLength(s, i);
                    if (length == 0)
                    {
                        throw new XPathException("xml-to-json: invalid escape sequence in \"" + s + "\"", "FOJS0007", context);
                    }
                    json.Append(s, i, length);
                    // Minus one because the loop adds one.
                    i += length - 1;
                }
                else
                {
                    int two = "\"\\/\b\f\n\r\t".IndexOf(c);
                    json.Append(two >= 0 ? "\\" + "\"\\/bfnrt"[two]
                        : c < 0x20 || c >= 0x7F && c <= 0x9F ? "\\u" + ((int)c).ToString("X4") : c.ToString());
                }
            }
            json.Append('"');
        }

        /// <summary>The length of the valid JSON escape sequence at position i, or 0 if there is none.</summary>
        private static int escapeLength(string s, int i)
        {
            if (i + 1 < s.Length && "\"\\/bfnrt".IndexOf(s[i + 1]) >= 0)
            {
                return 2;
            }
            return i + 5 < s.Length && s[i + 1] == 'u' && int.TryParse(s.Substring(i + 2, 4), System.Globalization.NumberStyles.AllowHexSpecifier, null, out _) ? 6 : 0;
        }

        /// <summary>A key marked as escaped with its escape sequences decoded, for comparing keys (FOJS0007 for a bad one).</summary>
        private string unescape(string key)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < key.Length; i++)
            {
                if (key[i] != '\\')
                {
                    sb.Append(key[i]);
                    continue;
                }
                int length = escapeLength(key, i);
                if (length == 0)
                {
                    throw new XPathException("xml-to-json: invalid escape sequence in key \"" + key + "\"", "FOJS0007", context);
                }
                char e = key[i + 1];
                sb.Append(length == 6 ? (char)int.Parse(key.Substring(i + 2, 4), System.Globalization.NumberStyles.AllowHexSpecifier)
                    : e == 'b' ? '\b' : e == 'f' ? '\f' : e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e);
                i += length - 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Processing instructions and comments are dropped.
        /// </summary>
        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties)
        {
        }

        public override void comment(UnicodeString content, Location locationId, int properties)
        {
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            // Atomic values and functions are rejected; nodes are replayed as events into this
            // receiver.
            if (!(item is NodeInfo node))
            {
                throw invalid("the input must be a node, not " + Err.depict(item));
            }
            node.copy(this, 0, locationId);
        }

        /// <summary>Passes the JSON text to the output; FOJS0006 if the input held no element.</summary>
        public override void close()
        {
            if (!done)
            {
                throw invalid("the input contains no element of the JSON representation");
            }
            // Nothing reaches the output until close, so an error leaves the consumer untouched.
            output.accept(StringView.of(json.ToString()));
        }
    }
}
