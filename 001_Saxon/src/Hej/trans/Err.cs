using System.Text;

namespace Saxon.Hej.trans
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Formats names and values for inclusion in error messages.
    /// </summary>
    public static class Err
    {
        public const int ELEMENT = 1;
        public const int ATTRIBUTE = 2;
        public const int VALUE = 4;
        public const int GENERAL = 5;

        /// <summary>Quote a string for an error message.</summary>
        public static string wrap(string text)
        {
            return wrap(text, GENERAL);
        }

        public static string wrap(UnicodeString text)
        {
            return wrap(text?.ToString(), GENERAL);
        }

        public static string wrap(UnicodeString text, int kind)
        {
            return wrap(text?.ToString(), kind);
        }

        /// <summary>
        /// Present a string in an error message: an element name as <c>&lt;name&gt;</c>, an attribute
        /// name as <c>@name</c>, anything else in quotes (single quotes if it holds a double quote),
        /// with newlines and tabs made visible. A long VALUE is shortened to its start and end.
        /// </summary>
        public static string wrap(string text, int kind)
        {
            if (text == null)
            {
                return "(null)";
            }
            switch (kind)
            {
                case ELEMENT:
                    return "<" + text + ">";
                case ATTRIBUTE:
                    return "@" + text;
            }
            if (kind == VALUE && text.Length > 30)
            {
                text = text.Substring(0, 10) + "..." + text.Substring(text.Length - 10);
            }
            StringBuilder sb = new StringBuilder(text.Length + 2);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            string quote = text.IndexOf('"') >= 0 ? "'" : "\"";
            return quote + sb + quote;
        }

        /// <summary>
        /// Depict a sequence for an error message: "()" if empty, the item if single, else the
        /// first three items in parentheses followed by "..." if there are more.
        /// </summary>
        public static string depictSequence(Sequence seq)
        {
            if (seq == null)
            {
                return "(*null*)";
            }
            GroundedValue value = seq.materialize();
            int length = value.getLength();
            if (length == 0)
            {
                return "()";
            }
            if (length == 1)
            {
                return depict(value.itemAt(0));
            }
            StringBuilder sb = new StringBuilder("(");
            for (int i = 0; i < length && i < 3; i++)
            {
                sb.Append(i == 0 ? "" : ", ").Append(depict(value.itemAt(i)));
            }
            return sb.Append(length > 3 ? ", ...)" : ")").ToString();
        }

        /// <summary>Depict an item: a node by its kind and name, an atomic value by its quoted value.</summary>
        public static string depict(Item item)
        {
            if (item is NodeInfo node)
            {
                switch (node.getNodeKind())
                {
                    case 9: return "document-node()";
                    case 1: return "<" + node.getDisplayName() + ">";
                    case 2: return "@" + node.getDisplayName();
                    case 3: return "text{" + wrap(node.getUnicodeStringValue(), VALUE) + "}";
                    case 8: return "<!--" + wrap(node.getUnicodeStringValue(), VALUE) + "-->";
                    case 7: return "<?" + node.getDisplayName() + "?>";
                    case 13: return "xmlns:" + node.getLocalPart() + "=" + wrap(node.getUnicodeStringValue(), VALUE);
                    default: return "node()";
                }
            }
            if (item is AtomicValue)
            {
                return wrap(item.getUnicodeStringValue(), VALUE);
            }
            switch (item.getGenre())
            {
                case Genre.XNODE:
                case Genre.JNODE:
                    return "node()";
                case Genre.MAP:
                    return "map(*)";
                case Genre.ARRAY:
                    return "array(*)";
                case Genre.FUNCTION:
                    return "function(*)";
                default:
                    return describeGenre(item.getGenre());
            }
        }

        /// <summary>Describe the kind of an item for an error message, e.g. "an atomic value", "a map".</summary>
        public static string describeGenre(Genre genre)
        {
            switch (genre)
            {
                case Genre.ATOMIC: return "an atomic value";
                case Genre.XNODE: return "a node";
                case Genre.JNODE: return "a JSON node";
                case Genre.FUNCTION: return "a function item";
                case Genre.MAP: return "a map";
                case Genre.ARRAY: return "an array";
                case Genre.EXTERNAL: return "an external object";
                default: return "an item";
            }
        }
    }
}
