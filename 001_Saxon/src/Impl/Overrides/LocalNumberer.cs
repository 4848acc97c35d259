/*
 * Locale-sensitive number and date wording for the numbering machinery: month and day names come
 * from .NET culture date formats, while cardinal and ordinal words come from ICU spell-out rule
 * sets of the matching ICU culture. The constructor resolves both cultures from the language alone
 * and falls back to English when the language is unknown. toOrdinalWords picks a rule set in
 * several passes, from an exact name down to any set named with "ordinal" and finally the locale
 * default, then applies the requested word case.
 */
using Saxon.Hej.expr.number;
using Saxon.Hej.str;
using System.Globalization;

using Saxon.Ejava.lang;
using Saxon.Hej.lib;
using ICU4N.Globalization;
using ICU4N;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Saxon.Impl.Overrides
{
    public class LocalNumberer : Numberer_en
    {
        private readonly CultureInfo culture;
        /// <summary>
        /// Set only by the English fallback; stays null when the requested language resolves.
        /// </summary>
        private CultureInfo defaultLocale;
        private readonly Dictionary<string, string> ordinalParamIndex = new Dictionary<string, string>();

        private readonly UCultureInfo uCulture;

        /// <summary>
        /// Only the language is used to look up cultures; an unknown name makes GetCultureInfo
        /// throw, and both cultures then switch to English.
        /// </summary>
        public LocalNumberer(string language, string country)
        {
            try
            {
                culture = CultureInfo.GetCultureInfo(language, true);
                uCulture = UCultureInfo.GetCultureInfoByIetfLanguageTag(language);
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.GetCultureInfo("en");
                defaultLocale = culture;
                uCulture = UCultureInfo.GetCultureInfoByIetfLanguageTag("en");
            }
        }

        /// <summary>
        /// Returns null unless the constructor fell back to English, so a non-null result signals
        /// that fallback.
        /// </summary>
        public override CultureInfo defaultedLocale()
        {
            return defaultLocale;
        }

        /// <summary>
        /// Uses the full month name when it fits maxWidth, else the abbreviation even if that is
        /// still too long; shorter names are padded with trailing spaces up to minWidth.
        /// </summary>
        public override string monthName(int month, int minWidth, int maxWidth)
        {
            DateTimeFormatInfo dtf = this.culture.DateTimeFormat;
            string name = dtf.GetMonthName(month);
            if (name.Length > maxWidth)
            {
                name = dtf.GetAbbreviatedMonthName(month);
            }
            if (name.Length < minWidth)
            {
                name = name.PadRight(minWidth);
            }
            return name;
        }

        public override string dayName(int day, int minWidth, int maxWidth)
        {
            DateTimeFormatInfo dtf = this.culture.DateTimeFormat;
            // day % 7 maps 7 to Sunday (0) and 1 to Monday, following DayOfWeek's numbering.
            DayOfWeek dow = (DayOfWeek)(day % 7);
            string name = dtf.GetDayName(dow);
            if (name.Length > maxWidth)
            {
                name = dtf.GetAbbreviatedDayName(dow);
            }
            if (name.Length < minWidth)
            {
                name = name.PadRight(minWidth);
            }
            return name;
        }

        // Format the number using ICU. The "cardinal" parameter if specified must correspond to the name of one
        // of the rulesets defined in the locale
        public override string toWords(string cardinal, long number)
        {
            string ruleName = null;
            // An empty cardinal leaves ruleName null; a name not among the locale's rule sets and
            // not mentioning "ordinal" is reported to the console with the available names and
            // also leaves ruleName null.
            if (cardinal != "")
            {
                NumberFormatRules format = uCulture.NumberFormat.SpellOut;
                if (format.RuleSetNames.Contains(cardinal))
                {
                    ruleName = cardinal;
                }
                else if (cardinal.Contains("ordinal", StringComparison.InvariantCulture))
                {
                    ruleName = "%spellout-ordinal";
                }
                else
                {
                    System.Text.StringBuilder buff = new System.Text.StringBuilder();
                    buff.Append("Available formats are: ");
                    foreach (var formatName in format.RuleSetNames)
                    {
                        buff.Append(formatName).Append("; ");
                    }
                    Console.WriteLine(buff.ToString());
                }
            }
            return ICU4N.FormatNumberRuleBased.ToString(number, default(NumberPresentation), ruleName, uCulture);
        }


        public override string toOrdinalWords(string ordinalParam, long number, int wc)
        {
            NumberFormatRules format = uCulture.NumberFormat.SpellOut;
            string ruleName = null;

            // Empty, "yes" or the explicit name all select the standard ordinal spell-out set; any
            // other value starting with '%' is taken as a rule set name and checked below.
            if (ordinalParam == "" || ordinalParam == "yes" || ordinalParam == "%spellout-ordinal")
            {
                ruleName = "%spellout-ordinal";
            } else if (ordinalParam.StartsWith('%'))
            {
                ruleName = ordinalParam;
            }
            else if (ordinalParam.StartsWith("-") && ordinalParam.Length >= 2)
            {
                // For "-e" the target is "e": each rule set formats 2, and the first whose output
                // ends with "e" wins.
                string target = ordinalParam.Substring(1);
                // the parameter will be a suffix such as -e, which means we search
                // for a rule set whose output for the number 2 ends with that suffix
                foreach (var setName in format.RuleSetNames)
                {
                    var expected = ICU4N.FormatNumberRuleBased.ToString(2, default(NumberPresentation), setName, uCulture);
                    if (expected.EndsWith(target))
                    {
                        ruleName = setName;
                        break;
                    }
                }
            }
            else if (ordinalParam.StartsWith("2=") && ordinalParam.Length >= 3)
            {
                // For "2=second" the rule set whose rendering of 2 is exactly "second" is chosen.
                string target = ordinalParam.Substring(2);
                foreach (var setName in format.RuleSetNames)
                {
                    var expected = ICU4N.FormatNumberRuleBased.ToString(2, default(NumberPresentation), setName, uCulture);
                    if (expected == target)
                    {
                        ruleName = setName;
                        break;
                    }
                }
            }

            // If we didn't find a rule name that gives the output requested, use the first rule that contains
            // the word "ordinal"

            if (ruleName == null || !format.RuleSetNames.Contains(ruleName))
            {
                // Takes the first rule set whose name contains "ordinal", in the order the locale
                // lists them.
                foreach (var formatName in format.RuleSetNames)
                {
                    var formatted = ICU4N.FormatNumberRuleBased.ToString(2, default(NumberPresentation), formatName, uCulture);
                    if (formatName.Contains("ordinal"))
                    {
                        ruleName = formatName;
                        break;
                    }
                }
            }

            // Last resort is the locale default rule set; only when that is also null are plain
            // digits returned.
            if (ruleName == null)
            {
                ruleName = format.DefaultRuleSetName;
            }

            if (ruleName != null)
            {
                string words = ICU4N.FormatNumberRuleBased.ToString(number, default(NumberPresentation), ruleName, uCulture);
                return wordCase(words, wc);
            }
            else
            {
                return number.ToString();
            }
        }

        private String wordCase(String s, int wc)
        {
            switch (wc)
            {
                case UPPER_CASE:
                    return s.ToUpper();
                case LOWER_CASE:
                    return s.ToLower();
                // Text already starting with an upper-case then a lower-case letter is kept as is;
                // otherwise culture title casing capitalises each word.
                case TITLE_CASE:
                    // Numbers longer that 1 char might be Roman numerals which we do not want to convert
                    if (s.Length > 1 && char.IsUpper(s[0]) && char.IsLower(s[1]))
                    {
                        return s;
                    }
                    else
                    {
                        return (toTitleCase(s));
                    }
                default:
                    return s;
            }
        }

        public override string toTitleCase(string s)
        {
            return culture.TextInfo.ToTitleCase(s);
        }


    }
}
