namespace Saxon.Hej.regex
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Saxon.Hej;
    using Saxon.Hej.str;

    /// <summary>
    /// A regular expression in the XPath or XML Schema dialect (chosen by the host language), translated
    /// by <see cref="RegexTranslator"/> and run by the .NET regex engine.
    /// </summary>
    public class ARegularExpression : DotNetRegularExpression
    {
        /// <param name="pattern">the expression</param>
        /// <param name="flags">the flags: any of s, m, i, x, q, optionally followed by ';' and engine options</param>
        /// <param name="hostLanguage">"XSD10" or "XSD11" for the Schema dialect; otherwise the XPath dialect</param>
        /// <param name="warnings">receives any warnings, if not null</param>
        /// <param name="config">the configuration compiling it; the translation depends on nothing in it</param>
        /// <exception cref="Saxon.Hej.trans.XPathException">FORX0001 for invalid flags, FORX0002 for an invalid expression</exception>
        public ARegularExpression(UnicodeString pattern, string flags, string hostLanguage, IList<string> warnings, Configuration config)
            : this(new RegexTranslator(pattern, flags, hostLanguage, warnings), flags)
        {
        }

        private ARegularExpression(RegexTranslator translator, string flags)
            : base(translator.getPattern(), RegexOptions.None, flags, translator.isLiteral(), translator.getGroupParents())
        {
        }
    }
}
