namespace Saxon.Impl.Helpers
{
    using System;
    using System.Globalization;

    /// <summary>Reads the pseudo-attributes (<c>name="value"</c> pairs) of a processing instruction such as xml-stylesheet.</summary>
    public static class ProcInstParser
    {
        /// <summary>
        /// The value of the named pseudo-attribute, with character and predefined entity references
        /// expanded; null if it is absent or the content is not a well-formed list of pseudo-attributes.
        /// </summary>
        public static string getPseudoAttribute(string content, string name)
        {
            int pos = 0;
            while (true)
            {
                while (pos < content.Length && char.IsWhiteSpace(content[pos]))
                {
                    pos++;
                }
                // The name is everything up to the next '=', trimmed. With no '=' left, or at the
                // end of content, the search ends with null, which covers an absent name.
                int eq = content.IndexOf('=', pos);
                if (pos >= content.Length || eq < 0)
                {
                    return null;
                }
                string attName = content.Substring(pos, eq - pos).Trim();
                pos = eq + 1;
                while (pos < content.Length && char.IsWhiteSpace(content[pos]))
                {
                    pos++;
                }
                if (pos >= content.Length || (content[pos] != '"' && content[pos] != '\''))
                {
                    return null;
                }
                // The value closes at the next quote of the same kind, so the other kind may
                // appear inside it.
                int close = content.IndexOf(content[pos], pos + 1);
                if (close < 0)
                {
                    return null;
                }
                // The first matching pseudo-attribute wins. Example: for href="a.xsl"
                // type="text/xsl", asking for type gives "text/xsl".
                if (attName == name)
                {
                    return unescape(content.Substring(pos + 1, close - pos - 1));
                }
                pos = close + 1;
            }
        }

        private static string unescape(string value)
        {
            // The input is returned unchanged when there is nothing to expand.
            if (value.IndexOf('&') < 0)
            {
                return value;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // An ampersand with no later semicolon is copied as it stands.
                int semi = value[i] == '&' ? value.IndexOf(';', i) : -1;
                if (semi < 0)
                {
                    sb.Append(value[i]);
                    continue;
                }
                string entity = value.Substring(i + 1, semi - i - 1);
                switch (entity)
                {
                    case "lt": sb.Append('<'); break;
                    case "gt": sb.Append('>'); break;
                    case "amp": sb.Append('&'); break;
                    case "quot": sb.Append('"'); break;
                    case "apos": sb.Append('\''); break;
                    default:
                        // An unknown named entity makes the whole value null.
                        if (!entity.StartsWith("#"))
                        {
                            return null;
                        }
                        // "#x" is hexadecimal, otherwise decimal: "&#x41;" and "&#65;" both give
                        // "A". Digits int.Parse cannot read throw FormatException, and code points
                        // char.ConvertFromUtf32 rejects throw ArgumentOutOfRangeException.
                        int code = entity.StartsWith("#x")
                            ? int.Parse(entity.Substring(2), NumberStyles.HexNumber)
                            : int.Parse(entity.Substring(1));
                        sb.Append(char.ConvertFromUtf32(code));
                        break;
                }
                // Resume after the semicolon; the loop's increment steps past it.
                i = semi;
            }
            return sb.ToString();
        }
    }
}
