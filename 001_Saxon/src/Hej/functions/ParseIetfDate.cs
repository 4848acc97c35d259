namespace Saxon.Hej.functions
{
    using System.Text.RegularExpressions;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:parse-ietf-date($value): the dateTime of a date in the formats of the IETF protocols (RFC 1123, RFC 850,
    /// asctime), case-blind; a two-digit year is in the 1900s, no timezone means UTC (FORG0010 if the input is not such a date).
    /// </summary>
    public class ParseIetfDate : SystemFunction
    {
        /// <summary>
        /// DSEP separates day, month and year by whitespace, or by a hyphen with optional
        /// whitespace around it, so "06-Nov-94" and "06 Nov 1994" both match.
        /// </summary>
        private const string SPACE = "[ \\t\\r\\n]", DSEP = "(?:" + SPACE + "+|" + SPACE + "*-" + SPACE + "*)", TZ_NAMES = "UT|UTC|GMT|EST|EDT|CST|CDT|MST|MDT|PST|PDT";
        private const string MONTH = "(?<m>Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)", DAY = "(?<d>[0-9][0-9]?)", YEAR = "(?<y>[0-9][0-9](?:[0-9][0-9])?)";
        private const string TIME = "(?<h>[0-9][0-9]?):(?<min>[0-9][0-9])(?::(?<s>[0-9][0-9](?:\\.[0-9]+)?))?(?:" + SPACE + "*(?:(?<tzname>" + TZ_NAMES + ")|(?<tzsign>[+-])(?<tzh>[0-9][0-9]?):?(?<tzm>[0-9][0-9])?"
            + "(?:" + SPACE + "*\\(" + SPACE + "*(?:" + TZ_NAMES + ")" + SPACE + "*\\))?))?";
        /// <summary>
        /// A leading weekday name, with an optional comma, is accepted and then ignored. The two
        /// alternatives are "day month year time" and the asctime order "month day time year".
        /// </summary>
        private static readonly Regex SYNTAX = new Regex("^" + SPACE + "*(?:(?:Mon|Tue|Wed|Thu|Fri|Sat|Sun|Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday),?" + SPACE + "+)?"
            + "(?:" + DAY + DSEP + MONTH + DSEP + YEAR + SPACE + "+" + TIME + "|" + MONTH + DSEP + DAY + SPACE + "+" + TIME + SPACE + "+" + YEAR + ")" + SPACE + "*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item value = arguments[0].head();
            if (value == null)
            {
                return EmptySequence.getInstance();
            }
            Match m = SYNTAX.Match(value.getStringValue());
            try
            {
                if (m.Success)
                {
                    // A two-digit year is put in the 1900s, so "94" becomes "1994". A four-digit
                    // year is kept as written.
                    string year = m.Groups["y"].Value.Length == 2 ? "19" + m.Groups["y"].Value : m.Groups["y"].Value;
                    // The month's place in the packed name string, divided by 3, gives the month
                    // number. "sep" is at index 24, so 24 / 3 + 1 = 9. Lowercasing is needed
                    // because the regex matches any case.
                    int month = "janfebmaraprmayjunjulaugsepoctnovdec".IndexOf(m.Groups["m"].Value.ToLowerInvariant()) / 3 + 1;
                    // A numeric offset is sign times (hours * 60 + minutes), so "-0530" gives -330
                    // and "+5" gives 300. A name in parentheses after an offset is matched but
                    // ignored. No timezone at all gives 0, which is UTC.
                    int tz = m.Groups["tzname"].Success ? tzOffset(m.Groups["tzname"].Value.ToUpperInvariant())
                        : m.Groups["tzsign"].Success ? (m.Groups["tzsign"].Value == "-" ? -1 : 1) * (int.Parse(m.Groups["tzh"].Value) * 60 + (m.Groups["tzm"].Success ? int.Parse(m.Groups["tzm"].Value) : 0))
                        : 0;
                    // This builds the xs:dateTime lexical form with padded fields. "Sun, 06 Nov
                    // 1994 8:49:37 GMT" becomes "1994-11-06T08:49:37+00:00".
                    return DateTimeValue.parseDateTime(year + "-" + month.ToString("D2") + "-" + m.Groups["d"].Value.PadLeft(2, '0') + "T" + m.Groups["h"].Value.PadLeft(2, '0') + ":" + m.Groups["min"].Value
                        + ":" + (m.Groups["s"].Success ? m.Groups["s"].Value : "00") + (tz < 0 ? "-" : "+") + (System.Math.Abs(tz) / 60).ToString("D2") + ":" + (System.Math.Abs(tz) % 60).ToString("D2"));
                }
            }
            catch (XPathException)
            {
                // a date, time or timezone out of range: reported below
            }
            // This is reached both when the syntax does not match and when parseDateTime rejects
            // the assembled value.
            throw new XPathException("Invalid IETF date value " + Err.wrap(value.getStringValue()), "FORG0010", context);
        }

        /// <summary>The offset in minutes of a named timezone.</summary>
        private static int tzOffset(string name) => name switch
        {
            "EDT" => -4 * 60,
            "EST" or "CDT" => -5 * 60,
            "CST" or "MDT" => -6 * 60,
            "MST" or "PDT" => -7 * 60,
            "PST" => -8 * 60,
            _ => 0
        };
    }
}
