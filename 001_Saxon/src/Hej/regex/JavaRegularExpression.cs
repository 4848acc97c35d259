namespace Saxon.Hej.regex
{
    using System.Text.RegularExpressions;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;

    /// <summary>
    /// A regular expression in the native syntax of the platform's regex engine, untranslated. The flags
    /// are the XPath letters: s (dot matches newline), m (multi-line), i (ignore case), x (ignore whitespace
    /// in the expression) and q (the expression and replacement strings are literal text).
    /// </summary>
    public class JavaRegularExpression : DotNetRegularExpression
    {
        public JavaRegularExpression(UnicodeString regex, string flags)
            : base(flags.Contains('q') ? Regex.Escape(regex.ToString()) : regex.ToString(), optionsFor(flags), flags, flags.Contains('q'), null)
        {
        }

        private static RegexOptions optionsFor(string flags)
        {
            RegexOptions options = RegexOptions.None;
            foreach (char c in flags)
            {
                switch (c)
                {
                    case 's':
                        options |= RegexOptions.Singleline;
                        break;
                    case 'm':
                        options |= RegexOptions.Multiline;
                        break;
                    case 'i':
                        options |= RegexOptions.IgnoreCase;
                        break;
                    case 'x':
                        options |= RegexOptions.IgnorePatternWhitespace;
                        break;
                    case 'q':
                        break;
                    default:
                        throw new XPathException("Invalid character '" + c + "' in regular expression flags", "FORX0001");
                }
            }
            return options;
        }
    }
}
