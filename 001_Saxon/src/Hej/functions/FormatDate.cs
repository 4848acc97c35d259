namespace Saxon.Hej.functions
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:format-date, fn:format-time and fn:format-dateTime: a date/time value laid out by a picture
    /// string of literal text and [...] markers naming a component with optional presentation and width
    /// modifiers. Names come from the language's numberer; an unsupported language or calendar falls
    /// back to English and the Gregorian calendar, with a "[Language: en]" or "[Calendar: AD]" prefix.
    /// </summary>
    public class FormatDate : SystemFunction
    {
        /// <summary>
        /// This matches a width such as "2", "2-4", "*-3" or "3-*". A "*" means no limit at that
        /// end.
        /// </summary>
        private static readonly Regex WIDTH = new Regex(@"^(\*|[0-9]+)(-(\*|[0-9]+))?$");
        /// <summary>
        /// The lazy first group keeps at least one character of the main modifier. The trailing a,
        /// t, c or o, with an optional parenthesised suffix for c and o, is split off; for example,
        /// "1o" gives "1" and "o".
        /// </summary>
        private static readonly Regex SECOND_MODIFIER = new Regex(@"^(.+?)([at]|[co](\(.+\))?)$", RegexOptions.Singleline);
        /// <summary>
        /// The spaces at both ends let a code be matched as a whole word, so "A" does not match
        /// inside "AD".
        /// </summary>
        private const string CALENDARS = " AD AH AME AM AP AS BE CB CE CL CS EE FE ISO JE KE KY ME MS NS OS RS SE SH SS TE VE VS ";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is CalendarValue value))
            {
                return EmptySequence.getInstance();
            }
            return new StringValue(formatDate(value, arguments[1].head().getStringValue(), optional(arguments, 2), optional(arguments, 3), context.getConfiguration()));
        }

        private static string optional(Sequence[] arguments, int i)
        {
            string s = arguments.Length > i ? arguments[i].head()?.getStringValue() : null;
            // An absent or empty argument becomes null, which selects the default language or
            // calendar.
            return string.IsNullOrEmpty(s) ? null : s.Trim();
        }

        /// <summary>The value formatted by the picture, in the language and calendar given (null for the defaults).</summary>
        /// <exception cref="XPathException">FOFD1340 for an invalid picture or calendar; FOFD1350 for a component the value lacks</exception>
        public static string formatDate(CalendarValue value, string picture, string language, string calendar, Configuration config)
        {
            StringBuilder sb = new StringBuilder();
            Numberer numberer = FormatInteger.makeNumberer(config, language);
            if (language != null && numberer.defaultedLocale() != null)
            {
                sb.Append("[Language: en]");
            }
            // A calendar other than AD and ISO is accepted if it is in the list, an EQName, or a
            // prefixed name. It is still formatted as AD, and the output is prefixed to say so.
            if (calendar != null && calendar != "AD" && calendar != "ISO")
            {
                bool known = CALENDARS.Contains(" " + calendar + " ") || calendar.StartsWith("Q{") || calendar.IndexOf(':') > 0;
                if (!known)
                {
                    throw new XPathException("Unknown calendar " + calendar, "FOFD1340");
                }
                sb.Append("[Calendar: AD]");
            }
            for (int i = 0; i < picture.Length; i++)
            {
                char c = picture[i];
                // A doubled "[[" or "]]" stands for one literal bracket.
                if ((c == '[' || c == ']') && i + 1 < picture.Length && picture[i + 1] == c)
                {
                    sb.Append(c);
                    i++;
                }
                else if (c == '[')
                {
                    int close = picture.IndexOf(']', i);
                    if (close < 0)
                    {
                        throw bad(picture, "'[' without a matching ']'");
                    }
                    // Whitespace inside a marker is removed first, so "[Y, 2]" reads as "[Y,2]".
                    sb.Append(formatComponent(value, Regex.Replace(picture.Substring(i + 1, close - i - 1), @"\s", ""), picture, numberer));
                    i = close;
                }
                else if (c == ']')
                {
                    throw bad(picture, "']' outside a variable marker");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static string formatComponent(CalendarValue value, string marker, string picture, Numberer numberer)
        {
            if (marker.Length == 0 || "YMDdFWwHhPmsfZzCE".IndexOf(marker[0]) < 0)
            {
                throw bad(picture, "unknown component [" + marker + "]");
            }
            char component = marker[0];
            bool date = !(value is TimeValue), time = !(value is DateValue);
            // Y, M, D, d, F, W, w and E need a date part, and H, h, P, m, s and f need a time
            // part. Z, z and C are allowed for any value.
            if (!("YMDdFWwE".IndexOf(component) >= 0 ? date : "HhPmsf".IndexOf(component) >= 0 ? time : true))
            {
                throw new XPathException("Component [" + component + "] is not available in a value of type " + value.getItemType().getDisplayName(), "FOFD1350");
            }
            string modifiers = marker.Substring(1);
            int min = 1, max = int.MaxValue;
            bool widthGiven = false;
            // The width follows the last comma, because the modifier before it may itself contain
            // a comma.
            int comma = modifiers.LastIndexOf(',');
            if (comma >= 0)
            {
                Match w = WIDTH.Match(modifiers.Substring(comma + 1));
                if (!w.Success)
                {
                    throw bad(picture, "invalid width modifier in [" + marker + "]");
                }
                min = w.Groups[1].Value == "*" ? 1 : int.Parse(w.Groups[1].Value, CultureInfo.InvariantCulture);
                max = !w.Groups[3].Success || w.Groups[3].Value == "*" ? int.MaxValue : int.Parse(w.Groups[3].Value, CultureInfo.InvariantCulture);
                // A minimum of zero, or a maximum below the minimum such as ",3-2", raises
                // FOFD1340.
                if (min < 1 || max < min)
                {
                    throw bad(picture, "invalid width modifier in [" + marker + "]");
                }
                widthGiven = true;
                modifiers = modifiers.Substring(0, comma);
            }
            string second = "";
            Match m = SECOND_MODIFIER.Match(modifiers);
            if (m.Success)
            {
                modifiers = m.Groups[1].Value;
                second = m.Groups[2].Value;
            }
            bool named = modifiers == "n" || modifiers == "N" || modifiers == "Nn";
            // A name modifier on a numeric-only component, such as [Dn], is replaced by that
            // component's default, just like an empty modifier.
            if (modifiers.Length == 0 || named && "MFPEC".IndexOf(component) < 0)
            {
                // Minutes and seconds default to two digits, names to lower case, and timezones to
                // +hh:mm.
                modifiers = "ms".IndexOf(component) >= 0 ? "01" : "FPEC".IndexOf(component) >= 0 ? "n" : "Zz".IndexOf(component) >= 0 ? "01:01" : "1";
                named = modifiers == "n";
            }
            DateTimeValue dt = value.toDateTime();
            if (component == 'Z' || component == 'z')
            {
                return timezone(value, modifiers, second, component == 'z');
            }
            if (named && component != 'M' && component != 'F')
            {
                // Only these names are built here. C always gives "AD", matching the fallback to
                // the Gregorian calendar.
                string name = component == 'P' ? (dt.getHour() < 12 ? "am" : "pm") : component == 'E' ? (dt.getYear() > 0 ? "AD" : "BC") : "AD";
                // "N" gives upper case, "n" lower case, and "Nn" title case; the result is then
                // cut to the maximum width.
                name = modifiers == "N" ? name.ToUpperInvariant() : modifiers == "n" ? name.ToLowerInvariant() : name.Substring(0, 1).ToUpperInvariant() + name.Substring(1).ToLowerInvariant();
                return name.Length > max ? name.Substring(0, max) : name;
            }
            long days = CalendarValue.daysSinceEpoch(dt.getYear(), dt.getMonth(), dt.getDay());
            // C# % keeps the sign of the dividend, so days % 7 is in -6..6. Adding 10 gives 4..16,
            // and the second % 7 plus 1 puts the result in 1..7 even for days before the epoch.
            int dow = (int)(((days % 7) + 10) % 7) + 1;
            if (named)
            {
                string name = component == 'M' ? numberer.monthName(dt.getMonth(), min, max) : numberer.dayName(dow, min, max);
                return modifiers == "N" ? name.ToUpperInvariant() : modifiers == "n" ? name.ToLowerInvariant() : name;
            }
            bool digits = false;
            int digitSigns = 0, zero = '0';
            for (int i = 0; i < modifiers.Length; i++)
            {
                // The zero digit is found from any decimal digit in the modifier, so a picture
                // written in another script's digits is output in that script.
                if (CharUnicodeInfo.GetUnicodeCategory(modifiers, i) == UnicodeCategory.DecimalDigitNumber)
                {
                    digits = true;
                    zero = char.ConvertToUtf32(modifiers, i) - CharUnicodeInfo.GetDecimalDigitValue(modifiers, i);
                }
                if (char.IsDigit(modifiers, i) || modifiers[i] == '#')
                {
                    digitSigns++;
                }
            }
            // Without an explicit width, the digit and "#" signs set the width. "01" means exactly
            // 2 characters; "1" means at least 1 and no maximum.
            if (digits && !widthGiven)
            {
                min = digitSigns;
                max = digitSigns > 1 ? digitSigns : int.MaxValue;
            }
            if (component == 'f')
            {
                // The fraction is taken to nine digits, cut to the maximum, padded to the minimum,
                // and then stripped of trailing zeros down to the minimum. For example, 0.12 s
                // with [f] gives "12".
                string fraction = dt.getNanosecond().ToString("000000000", CultureInfo.InvariantCulture);
                fraction = fraction.Substring(0, Math.Min(max, 9)).PadRight(min, '0');
                int length = fraction.Length;
                while (length > min && fraction[length - 1] == '0')
                {
                    length--;
                }
                StringBuilder f = new StringBuilder();
                foreach (char d in fraction.Substring(0, length))
                {
                    f.Append(char.ConvertFromUtf32(zero + d - '0'));
                }
                return f.ToString();
            }
            long n;
            switch (component)
            {
                case 'Y': n = Math.Abs((long)dt.getYear()); break;
                case 'M': n = dt.getMonth(); break;
                case 'D': n = dt.getDay(); break;
                case 'd': n = days - CalendarValue.daysSinceEpoch(dt.getYear(), 1, 1) + 1; break;
                case 'F': n = dow; break;
                case 'W':
                case 'w':
                    // A week is numbered by the year (or, for [w], the month) of its fourth day.
                    // For [w], day 9 of a month gives (9 - 1) / 7 + 1 = 2.
                    long[] thursday = CalendarValue.dateFromDays(days - dow + 4);
                    n = component == 'w' ? (thursday[2] - 1) / 7 + 1 : (days - dow + 4 - CalendarValue.daysSinceEpoch(thursday[0], 1, 1)) / 7 + 1;
                    break;
                case 'H': n = dt.getHour(); break;
                // This maps hour 0 to 12, 12 to 12 and 13 to 1.
                case 'h': n = (dt.getHour() + 11) % 12 + 1; break;
                case 'm': n = dt.getMinute(); break;
                case 's': n = dt.getSecond(); break;
                default: n = dt.getYear() > 0 ? 1 : 0; break;
            }
            // A year with a digit picture and a maximum width is reduced to its last digits, so
            // [Y01] on 2024 gives "24".
            if (component == 'Y' && digits && max < 10)
            {
                n %= (long)Math.Pow(10, max);
            }
            string result;
            try
            {
                result = FormatInteger.format(Int64Value.makeIntegerValue(n), second.Length == 0 ? modifiers : modifiers + ";" + second, numberer);
            }
            catch (XPathException e)
            {
                throw bad(picture, e.Message);
            }
            StringBuilder padded = new StringBuilder();
            // Padding counts text elements rather than chars, so a digit outside the BMP counts
            // once.
            for (int i = new StringInfo(result).LengthInTextElements; digits && i < min; i++)
            {
                padded.Append(char.ConvertFromUtf32(zero));
            }
            return padded.Append(result).ToString();
        }

        /// <summary>A timezone as [Z] (+hh:mm and the forms its modifier asks for, or a military letter) or [z] (GMT+hh:mm).</summary>
        private static string timezone(CalendarValue value, string modifier, string second, bool gmt)
        {
            if (!value.hasTimezone())
            {
                // The military form shows "J" when there is no timezone; the other forms give an
                // empty string.
                return modifier == "Z" ? "J" : "";
            }
            int tz = value.getTimezoneInMinutes();
            int hours = Math.Abs(tz) / 60, minutes = Math.Abs(tz) % 60;
            if (modifier == "Z" && minutes == 0 && hours <= 12)
            {
                // Whole-hour offsets up to 12 get a letter. +1 to +9 map to A to I, +10 to +12 to
                // K to M (J is skipped), and -1 to -12 to N to Y. So +05:00 gives "E" and -03:00
                // gives "P".
                return tz == 0 ? "Z" : ((char)(tz > 0 ? (hours <= 9 ? 'A' + hours - 1 : 'K' + hours - 10) : 'N' + hours - 1)).ToString();
            }
            // With the "t" modifier, UTC is written as "Z" instead of as an offset.
            if (second == "t" && tz == 0)
            {
                return "Z";
            }
            int digitCount = 0, separator = -1;
            for (int i = 0; i < modifier.Length; i++)
            {
                if (char.IsDigit(modifier[i]))
                {
                    digitCount++;
                }
                else if (separator < 0)
                {
                    separator = i;
                }
            }
            if (digitCount == 0)
            {
                modifier = "01:01";
                digitCount = 4;
                separator = 2;
            }
            string sign = tz < 0 ? "-" : "+";
            // With a separator, hours take as many digits as come before it: "01:01" gives +05:30.
            // Two digits or fewer with no separator add minutes only when nonzero: "1" gives +5 or
            // +5:30. More digits give hhmm: "0101" gives +0530.
            string result = separator > 0
                ? sign + hours.ToString(new string('0', separator), CultureInfo.InvariantCulture) + modifier[separator] + minutes.ToString("00", CultureInfo.InvariantCulture)
                : digitCount <= 2
                ? sign + hours.ToString(new string('0', digitCount), CultureInfo.InvariantCulture) + (minutes == 0 ? "" : ":" + minutes.ToString("00", CultureInfo.InvariantCulture))
                : sign + hours.ToString(new string('0', digitCount - 2), CultureInfo.InvariantCulture) + minutes.ToString("00", CultureInfo.InvariantCulture);
            return gmt ? "GMT" + result : result;
        }

        private static XPathException bad(string picture, string reason)
        {
            return new XPathException("Invalid date/time picture '" + picture + "': " + reason, "FOFD1340");
        }
    }
}
