namespace Saxon.Hej.functions
{
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Ejava.io;

    /// <summary>Selection of the files of a directory by their names.</summary>
    public class URIQueryParameters
    {
        /// <summary>
        /// A filter accepting the file names that match a glob pattern: "*" stands for any run of characters, "?" for
        /// any one character, and every other character for itself.
        /// </summary>
        public static FilenameFilter makeGlobFilter(string glob)
        {
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in glob)
            {
                sb.Append(c == '*' ? ".*" : c == '?' ? "." : Regex.Escape(c.ToString()));
            }
            return new RegexFilter(new Regex(sb.Append('$').ToString(), RegexOptions.Singleline));
        }

        /// <summary>A filter accepting the names that a regular expression matches.</summary>
        public class RegexFilter : FilenameFilter
        {
            private readonly Regex pattern;

            public RegexFilter(Regex pattern)
            {
                this.pattern = pattern;
            }

            public bool accept(File dir, string name) => matches(name);

            public bool matches(string name) => pattern.IsMatch(name);
        }
    }
}
