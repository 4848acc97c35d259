namespace Saxon.Hej.ma.json
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>
    /// Parses JSON text (RFC 7159) and reports its structure to a <see cref="JsonHandler"/>; a syntax error is
    /// FOJS0001. The options (F&amp;O 3.1 section 17.5) are: liberal (also accept numbers in any xs:double form,
    /// with leading zeros or a plus sign, and unescaped control characters in strings), duplicates (reject:
    /// FOJS0003; use-first; use-last; retain), escape (keep special characters as JSON escapes) and
    /// fallback (a function giving the replacement for an escape of a character not allowed in XML;
    /// by default U+FFFD). escape with fallback is FOJS0005, as is an unknown duplicates value.
    /// </summary>
    public class JsonParser
    {
        /// <summary>
        /// The JSON number grammar: no leading zeros, no plus sign, and digits on both sides of a
        /// point. So "01", "+1", "1." and ".5" all fail here; only liberal mode lets
        /// double.TryParse alone decide.
        /// </summary>
        private static readonly Regex STRICT_NUMBER = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

        private readonly string text;
        private readonly JsonHandler handler;
        private readonly XPathContext context;
        private readonly bool liberal;
        private readonly bool escape;
        private readonly string duplicates;
        private readonly FunctionItem fallback;
        private readonly IntPredicateProxy validChar;
        private int pos;

        /// <param name="allowedDuplicates">the values the duplicates option may take, the first being its default</param>
        public JsonParser(string text, IDictionary<string, GroundedValue> options, JsonHandler handler, XPathContext context, params string[] allowedDuplicates)
        {
            // A leading byte order mark is dropped. Offsets in error messages count from the text
            // after it, so they are one less than in the supplied string.
            this.text = text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
            this.handler = handler;
            this.context = context;
            liberal = flag(options, "liberal");
            escape = flag(options, "escape");
            // With no duplicates option, allowedDuplicates[0] is used, so at least one value must
            // be passed. A supplied value not in the list is FOJS0005.
            duplicates = options.TryGetValue("duplicates", out GroundedValue d) ? d.getStringValue() : allowedDuplicates[0];
            if (Array.IndexOf(allowedDuplicates, duplicates) < 0)
            {
                throw new XPathException("Invalid value for the duplicates option: " + duplicates, "FOJS0005");
            }
            fallback = options.TryGetValue("fallback", out GroundedValue f) ? (FunctionItem)f.head() : null;
            if (escape && fallback != null)
            {
                throw new XPathException("The escape and fallback options cannot be used together", "FOJS0005");
            }
            // Decides which code points convert treats as allowed in XML.
            validChar = context.getConfiguration().getValidCharacterChecker();
        }

        private static bool flag(IDictionary<string, GroundedValue> options, string name) =>
            options.TryGetValue(name, out GroundedValue v) && ((BooleanValue)v.head()).getBooleanValue();

        /// <summary>
        /// The offset is pos at the moment of the error; callers move pos back first when it should
        /// point at the start of the bad token.
        /// </summary>
        private XPathException error(string message) =>
            new XPathException("Invalid JSON input at offset " + pos + ": " + message, "FOJS0001");

        public void parse()
        {
            // The top-level value may be any JSON value, not only an object or array.
            parseValue(true);
            skipWhitespace();
            if (pos < text.Length)
            {
                throw error("unexpected content after the end of the JSON value");
            }
        }

        private void skipWhitespace()
        {
            while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\n' || text[pos] == '\r'))
            {
                pos++;
            }
        }

        private char next()
        {
            skipWhitespace();
            if (pos >= text.Length)
            {
                throw error("unexpected end of input");
            }
            return text[pos];
        }

        private void expect(char c)
        {
            if (next() != c)
            {
                throw error("expected '" + c + "', found '" + text[pos] + "'");
            }
            pos++;
        }

        /// <summary>Parses one value, reporting it to the handler only if emit is true (it is false for a duplicate entry that is dropped).</summary>
        private void parseValue(bool emit)
        {
            // next() skips whitespace and throws at end of input, so empty or all-whitespace text
            // is FOJS0001.
            char c = next();
            if (c == '{')
            {
                parseMap(emit);
            }
            else if (c == '[')
            {
                pos++;
                if (emit)
                {
                    handler.startArray();
                }
                // After '[' the next item must be ']' or a value. A trailing comma as in [1,]
                // reaches parseNumber with ']' and fails there.
                if (next() == ']')
                {
                    pos++;
                }
                else
                {
                    do
                    {
                        parseValue(emit);
                    }
                    while (separator(']'));
                }
                if (emit)
                {
                    handler.endArray();
                }
            }
            else if (c == '"')
            {
                string raw = readString();
                if (emit)
                {
                    string s = convert(raw, escape);
                    // The second argument is true only when escaping actually wrote a backslash
                    // into s.
                    handler.writeString(s, escape && s.IndexOf('\\') >= 0);
                }
            }
            else if (literal("true") || literal("false"))
            {
                if (emit)
                {
                    // literal has already consumed the word, so the first character c tells true
                    // from false.
                    handler.writeBoolean(c == 't');
                }
            }
            else if (literal("null"))
            {
                if (emit)
                {
                    handler.writeNull();
                }
            }
            else
            {
                // Anything else must be a number; an empty scan yields the "unexpected character"
                // error.
                parseNumber(emit);
            }
        }

        /// <summary>After a member: true for a comma (another member follows), false for the closing bracket.</summary>
        private bool separator(char close)
        {
            char c = next();
            // pos is advanced before the test and moved back on failure, so the offset names the
            // offending character.
            pos++;
            if (c == ',' || c == close)
            {
                return c == ',';
            }
            pos--;
            throw error("expected ',' or '" + close + "', found '" + c + "'");
        }

        private void parseMap(bool emit)
        {
            pos++;
            if (emit)
            {
                handler.startMap();
            }
            if (next() == '}')
            {
                pos++;
            }
            else
            {
                HashSet<string> keys = new HashSet<string>();
                do
                {
                    if (next() != '"')
                    {
                        throw error("expected a string key");
                    }
                    string raw = readString();
                    expect(':');
                    bool keep = true;
                    // Plain conversion keeps every code point, so keys that differ only in
                    // characters not allowed in XML stay distinct even though both would become
                    // U+FFFD.
                    if (!keys.Add(convert(raw, false, true)))
                    {
                        if (duplicates == "reject")
                        {
                            throw new XPathException("Duplicate key in JSON object: " + convert(raw, false, true), "FOJS0003");
                        }
                        // use-last and retain report the repeated key again; only use-first drops
                        // the later entry.
                        keep = duplicates != "use-first";
                    }
                    if (emit && keep)
                    {
                        string key = convert(raw, escape);
                        handler.setKey(key, escape && key.IndexOf('\\') >= 0);
                    }
                    // A dropped entry's value is still parsed, so its syntax is checked and pos
                    // moves past it. emit=false also silences every value nested in it.
                    parseValue(emit && keep);
                }
                while (separator('}'));
            }
            if (emit)
            {
                handler.endMap();
            }
        }

        private bool literal(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) == 0)
            {
                pos += word.Length;
                return true;
            }
            return false;
        }

        private void parseNumber(bool emit)
        {
            int start = pos;
            // Greedily takes a run of number-like characters, so "1-2" becomes one lexical that
            // then fails as a whole.
            while (pos < text.Length && "0123456789+-.eE".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            string lexical = text.Substring(start, pos - start);
            double value;
            // NumberStyles.Float with the invariant culture also allows a sign, a point and an
            // exponent. "+1.5e3" and "01" therefore pass only in liberal mode.
            if (lexical.Length == 0
                || !(liberal ? double.TryParse(lexical, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                              : STRICT_NUMBER.IsMatch(lexical) && double.TryParse(lexical, NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
            {
                // Reset so the error offset points at the start of the number.
                pos = start;
                throw error(lexical.Length == 0 ? "unexpected character '" + text[pos] + "'" : "invalid number " + lexical);
            }
            if (emit)
            {
                // The handler gets both the text as written and its double, e.g. "1.0e2" and 100.
                handler.writeNumeric(lexical, value);
            }
        }

        /// <summary>Reads a string literal, checking its escapes; returns its content as written, escapes included.</summary>
        private string readString()
        {
            // start is the first character after the opening quote.
            int start = ++pos;
            while (true)
            {
                if (pos >= text.Length)
                {
                    throw error("unclosed string");
                }
                char c = text[pos];
                if (c == '"')
                {
                    return text.Substring(start, pos++ - start);
                }
                if (c == '\\')
                {
                    bool ok = pos + 1 < text.Length && ("\"\\/bfnrt".IndexOf(text[pos + 1]) >= 0
                        || text[pos + 1] == 'u' && pos + 5 < text.Length && isHex(text.Substring(pos + 2, 4)));
                    if (!ok)
                    {
                        throw error("invalid escape sequence");
                    }
                    // The whole escape is skipped, so an escaped quote never ends the string.
                    pos += text[pos + 1] == 'u' ? 6 : 2;
                }
                else if (c < 0x20 && !liberal)
                {
                    // Only C0 controls below x20 are rejected; DEL and x80-x9F pass unescaped.
                    throw error("unescaped control character x" + ((int)c).ToString("X"));
                }
                else
                {
                    pos++;
                }
            }
        }

        private static bool isHex(string s) => int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _);

        /// <summary>
        /// The string a literal stands for. Unescaped (plain), every escape is decoded as it is. Otherwise a character
        /// not allowed in XML becomes the fallback's result (or U+FFFD); with escape, backslash, control
        /// characters and characters not allowed in XML are written as JSON escapes instead, and nothing else is escaped.
        /// </summary>
        private string convert(string raw, bool escape, bool plain = false)
        {
            StringBuilder sb = new StringBuilder(raw.Length);
            for (int i = 0; i < raw.Length;)
            {
                int cp;
                int start = i;
                if (raw[i] == '\\')
                {
                    // readString has already checked every escape in raw, so raw[i + 1] and the
                    // four hex digits are present.
                    char e = raw[i + 1];
                    i += 2;
                    if (e == 'u')
                    {
                        cp = int.Parse(raw.Substring(i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        i += 4;
                        if (char.IsHighSurrogate((char)cp) && i + 6 <= raw.Length && raw[i] == '\\' && raw[i + 1] == 'u'
                            && int.TryParse(raw.Substring(i + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int low)
                            && char.IsLowSurrogate((char)low))
                        {
                            cp = char.ConvertToUtf32((char)cp, (char)low);
                            i += 6;
                        }
                    }
                    else
                    {
                        // \", \\ and \/ stand for the character after the backslash.
                        cp = e == 'b' ? 8 : e == 'f' ? 12 : e == 'n' ? 10 : e == 'r' ? 13 : e == 't' ? 9 : e;
                    }
                }
                else
                {
                    cp = char.IsSurrogatePair(raw, i) ? char.ConvertToUtf32(raw, i) : raw[i];
                    // A literal surrogate pair takes two chars of raw.
                    i += cp > 0xFFFF ? 2 : 1;
                }
                bool valid = validChar.test(cp);
                if (plain)
                {
                    sb.Append(cp > 0xFFFF ? char.ConvertFromUtf32(cp) : ((char)cp).ToString());
                }
                else if (escape && (cp == '\\' || cp < 0x20 || cp >= 0x7F && cp <= 0x9F || !valid))
                {
                    int two = "\\\b\f\n\r\t".IndexOf((char)cp);
                    sb.Append(two >= 0 ? "\\" + "\\bfnrt"[two] : "\\u" + cp.ToString("X4"));
                }
                else if (!valid)
                {
                    // The fallback receives the character as written in the JSON text: the whole
                    // escape sequence (six characters, or twelve for a pair) or the literal
                    // character.
                    sb.Append(fallback == null ? "\uFFFD"
                        : SystemFunction.dynamicCall(fallback, context, new Sequence[] { new StringValue(raw.Substring(start, i - start)) }).head().getStringValue());
                }
                else
                {
                    sb.Append(char.ConvertFromUtf32(cp));
                }
            }
            return sb.ToString();
        }
    }
}
