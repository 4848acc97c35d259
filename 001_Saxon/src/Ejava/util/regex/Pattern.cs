using System.Text.RegularExpressions;

namespace Saxon.Ejava.util.regex
{
    /// <summary>
    /// A compiled regular expression, run by the .NET regex engine.
    /// </summary>
    public sealed class Pattern
    {
        private readonly string regex;
        private Regex whole;

        internal Regex Regex { get; }

        private Pattern(string regex)
        {
            this.regex = regex;
            Regex = new Regex(regex, RegexOptions.CultureInvariant);
        }

        public static Pattern compile(string regex) => new Pattern(regex);

        /// <summary>
        /// The same expression, anchored so that it matches only the whole input.
        /// </summary>
        internal Regex WholeInput => whole ??= new Regex("\\A(?:" + regex + ")\\z", RegexOptions.CultureInvariant);

        public Matcher matcher(string input) => new Matcher(this, input);
    }
}
