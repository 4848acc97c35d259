namespace Saxon.Hej.regex
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;

    /// <summary>
    /// A regular expression run by the .NET regex engine, whatever dialect it was written in. Matching never
    /// starts between the two halves of a surrogate pair, so characters above U+FFFF stay whole.
    /// </summary>
    public abstract class DotNetRegularExpression : RegularExpression
    {
        private const string NOT_INSIDE_PAIR = "(?![\\uDC00-\\uDFFF])";

        private readonly Regex regex;
        private readonly Regex whole;
        private readonly string flags;
        private readonly bool literalReplacement;
        private readonly int groupCount;
        private readonly int[] groupParents;

        /// <param name="pattern">the expression in .NET syntax</param>
        /// <param name="options">.NET options to compile it with</param>
        /// <param name="flags">the flags as the user gave them</param>
        /// <param name="literalReplacement">true if replacement strings are taken literally</param>
        /// <param name="groupParents">for each group number, the number of the group it is nested in (0 for
        /// none), or null to infer the nesting from the positions of the captured substrings</param>
        protected DotNetRegularExpression(string pattern, RegexOptions options, string flags, bool literalReplacement, int[] groupParents)
        {
            options |= RegexOptions.CultureInvariant;
            try
            {
                regex = new Regex(NOT_INSIDE_PAIR + "(?:" + pattern + ")", options);
                whole = new Regex("\\A(?:" + pattern + ")\\z", options);
            }
            catch (ArgumentException e)
            {
                throw new XPathException("Invalid regular expression: " + e.Message, "FORX0002");
            }
            this.flags = flags;
            this.literalReplacement = literalReplacement;
            this.groupParents = groupParents;
            foreach (int n in regex.GetGroupNumbers())
            {
                groupCount = Math.Max(groupCount, n);
            }
        }

        public bool matches(UnicodeString input) => whole.IsMatch(input.ToString());

        public bool containsMatch(UnicodeString input) => regex.IsMatch(input.ToString());

        public bool matchesEmptyString() => whole.IsMatch("");

        public RegexIterator analyze(UnicodeString input) => new ARegexIterator(regex.Match(input.ToString()), input.ToString(), groupCount, groupParents);

        public AtomicIterator tokenize(UnicodeString input) => new ATokenIterator(regex, input.ToString());

        public string getFlags() => flags;

        public UnicodeString replace(UnicodeString input, UnicodeString replacement)
        {
            if (literalReplacement)
            {
                string r = replacement.ToString();
                return StringView.tidy(regex.Replace(input.ToString(), m => r));
            }
            List<object> parts = parseReplacement(replacement.ToString());
            return StringView.tidy(regex.Replace(input.ToString(), m =>
            {
                StringBuilder sb = new StringBuilder();
                foreach (object part in parts)
                {
                    if (part is int n)
                    {
                        if (n <= groupCount && m.Groups[n].Success)
                        {
                            sb.Append(m.Groups[n].Value);
                        }
                    }
                    else
                    {
                        sb.Append((string)part);
                    }
                }
                return sb.ToString();
            }));
        }

        // The replacement as literal strings and group numbers. A "$" takes all the digits that follow it,
        // dropping trailing digits back to literal text while the number exceeds both 9 and the group count.
        private List<object> parseReplacement(string replacement)
        {
            List<object> parts = new List<object>();
            StringBuilder literal = new StringBuilder();
            for (int i = 0; i < replacement.Length; i++)
            {
                char c = replacement[i];
                if (c == '\\')
                {
                    if (i + 1 < replacement.Length && (replacement[i + 1] == '\\' || replacement[i + 1] == '$'))
                    {
                        literal.Append(replacement[++i]);
                    }
                    else
                    {
                        throw new XPathException("In the replacement string, '\\' must be followed by '\\' or '$'", "FORX0004");
                    }
                }
                else if (c == '$')
                {
                    int start = ++i;
                    while (i < replacement.Length && replacement[i] >= '0' && replacement[i] <= '9')
                    {
                        i++;
                    }
                    if (i == start)
                    {
                        throw new XPathException("In the replacement string, '$' must be followed by a digit", "FORX0004");
                    }
                    int end = i;
                    while (end - start > 1 && (end - start > 9 || int.Parse(replacement.Substring(start, end - start)) > groupCount))
                    {
                        end--;
                    }
                    parts.Add(literal.ToString());
                    literal.Clear();
                    parts.Add(int.Parse(replacement.Substring(start, end - start)));
                    literal.Append(replacement, end, i - end);
                    i--;
                }
                else
                {
                    literal.Append(c);
                }
            }
            parts.Add(literal.ToString());
            return parts;
        }

        public UnicodeString replaceWith(UnicodeString input, Func<UnicodeString, UnicodeString[], UnicodeString> replacer)
        {
            return StringView.tidy(regex.Replace(input.ToString(), m =>
            {
                UnicodeString[] groups = new UnicodeString[groupCount + 1];
                for (int n = 0; n <= groupCount; n++)
                {
                    groups[n] = m.Groups[n].Success ? StringView.tidy(m.Groups[n].Value) : EmptyUnicodeString.getInstance();
                }
                return replacer(groups[0], groups).ToString();
            }));
        }
    }
}
