using System.Text.RegularExpressions;
using Saxon.Ejava.lang;

namespace Saxon.Ejava.util.regex
{
    /// <summary>
    /// Matches a pattern against one input string: the whole of it (matches), or successive
    /// occurrences in it (find), exposing the groups of the last match.
    /// </summary>
    public sealed class Matcher
    {
        private readonly Pattern pattern;
        private readonly string input;
        private Match match;
        private int searchFrom;

        internal Matcher(Pattern pattern, string input)
        {
            this.pattern = pattern;
            this.input = input;
        }

        /// <summary>
        /// True if the whole input matches the pattern.
        /// </summary>
        public bool matches()
        {
            Match m = pattern.WholeInput.Match(input);
            match = m.Success ? m : null;
            return m.Success;
        }

        /// <summary>
        /// Looks for the next match after the previous one; an empty match moves the search on by
        /// one character so that the search always advances.
        /// </summary>
        public bool find()
        {
            if (searchFrom > input.Length)
            {
                match = null;
                return false;
            }
            Match m = pattern.Regex.Match(input, searchFrom);
            if (!m.Success)
            {
                match = null;
                searchFrom = input.Length + 1;
                return false;
            }
            match = m;
            searchFrom = m.Length == 0 ? m.Index + 1 : m.Index + m.Length;
            return true;
        }

        /// <summary>
        /// The text captured by group n of the last match (0 for the whole match), or null if the
        /// group took no part in it. Throws IllegalStateException if there is no last match.
        /// </summary>
        public string group(int n)
        {
            if (match == null)
            {
                throw new IllegalStateException("No match found");
            }
            Group g = match.Groups[n];
            return g.Success ? g.Value : null;
        }

        /// <summary>
        /// Replaces every match. In the replacement, $n stands for group n and a backslash takes
        /// the next character literally.
        /// </summary>
        public string replaceAll(string replacement)
        {
            var dotnet = new global::System.Text.StringBuilder();
            for (int i = 0; i < replacement.Length; i++)
            {
                char c = replacement[i];
                if (c == '\\' && i + 1 < replacement.Length)
                {
                    char next = replacement[++i];
                    dotnet.Append(next == '$' ? "$$" : next.ToString());
                }
                else if (c == '$')
                {
                    int start = i + 1;
                    int end = start;
                    while (end < replacement.Length && char.IsAsciiDigit(replacement[end]))
                    {
                        end++;
                    }
                    if (end == start)
                    {
                        throw new IllegalArgumentException("Illegal group reference in replacement");
                    }
                    dotnet.Append("${").Append(replacement, start, end - start).Append('}');
                    i = end - 1;
                }
                else
                {
                    dotnet.Append(c);
                }
            }
            return pattern.Regex.Replace(input, dotnet.ToString());
        }
    }
}
