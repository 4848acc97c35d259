using System.Text;
using Saxon.Hej.str;

namespace Saxon.Hej.trans
{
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
    }
}
