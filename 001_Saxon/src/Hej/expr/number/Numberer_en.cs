namespace Saxon.Hej.expr.number
{
    using System;

    /// <summary>English numbering: number words, ordinal words and suffixes, month and day names.</summary>
    public class Numberer_en : AbstractNumberer
    {
        private static readonly string[] UNITS = {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven",
            "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
        /// <summary>
        /// The first two entries are empty because numbers below 20 are taken from UNITS.
        /// </summary>
        private static readonly string[] TENS = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
        private static readonly string[] SCALE_NAMES = { "quintillion", "quadrillion", "trillion", "billion", "million", "thousand" };
        /// <summary>
        /// Ordered from largest down and matched by index with SCALE_NAMES; the first scale not
        /// above the number is used.
        /// </summary>
        private static readonly long[] SCALES = { 1000000000000000000L, 1000000000000000L, 1000000000000L, 1000000000L, 1000000L, 1000L };
        private static readonly string[] MONTHS = {
            "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        private static readonly string[] DAYS = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        private string tensUnitsSeparatorCardinal = " ";

        /// <summary>Sets what goes between tens and units in cardinal words, for example "-" for "forty-two".</summary>
        public void setTensUnitsSeparatorCardinal(string separator)
        {
            tensUnitsSeparatorCardinal = separator;
        }

        public override string toWords(string cardinal, long number) => words(number, tensUnitsSeparatorCardinal);

        public override string toOrdinalWords(string ordinalParam, long number, int wordCase)
        {
            // Ordinals always use "-" between tens and units, whatever the cardinal setting: 42
            // gives "forty-two", then "forty-second".
            string cardinal = words(number, "-");
            // The split falls just after the last space or hyphen, or at 0 when there is neither,
            // so only the last word is made ordinal.
            int split = Math.Max(cardinal.LastIndexOf(' '), cardinal.LastIndexOf('-')) + 1;
            string last = cardinal.Substring(split);
            string ord = last switch
            {
                "one" => "first",
                "two" => "second",
                "three" => "third",
                "five" => "fifth",
                "eight" => "eighth",
                "nine" => "ninth",
                "twelve" => "twelfth",
                _ => last.EndsWith("y") ? last.Substring(0, last.Length - 1) + "ieth" : last + "th"
            };
            string s = cardinal.Substring(0, split) + ord;
            return wordCase == UPPER_CASE ? s.ToUpperInvariant() : wordCase == LOWER_CASE ? s : toTitleCase(s);
        }

        private static string words(long n, string tensUnitsSeparator)
        {
            if (n < 0)
            {
                return "minus " + words(-n, tensUnitsSeparator);
            }
            if (n < 20)
            {
                return UNITS[n];
            }
            if (n < 100)
            {
                return TENS[n / 10] + (n % 10 == 0 ? "" : tensUnitsSeparator + UNITS[n % 10]);
            }
            // Numbers from 100 to 999 match no entry in SCALES and keep "hundred" as the scale.
            long scale = 100;
            string name = "hundred";
            for (int i = 0; i < SCALES.Length; i++)
            {
                if (n >= SCALES[i])
                {
                    scale = SCALES[i];
                    name = SCALE_NAMES[i];
                    break;
                }
            }
            long rest = n % scale;
            string head = words(n / scale, tensUnitsSeparator) + " " + name;
            // " and " comes only before a remainder under 100: 105 gives "one hundred and five",
            // 1234 gives "one thousand two hundred and thirty four" with the default separator.
            return rest == 0 ? head : head + (rest < 100 ? " and " : " ") + words(rest, tensUnitsSeparator);
        }

        protected override string ordinalSuffix(string ordinalParam, long number)
        {
            long tens = number % 100;
            // 11, 12 and 13 take "th" whatever their last digit, so 12 gives "12th" and 112 gives
            // "112th".
            if (tens >= 11 && tens <= 13)
            {
                return "th";
            }
            return (number % 10) switch
            {
                1 => "st",
                2 => "nd",
                3 => "rd",
                _ => "th"
            };
        }

        /// <summary>
        /// Months run from 1 (January) and days from 1 (Monday); anything outside 1-12 or 1-7 fails
        /// to index the arrays.
        /// </summary>
        public override string monthName(int month, int minWidth, int maxWidth) => fit(MONTHS[month - 1], minWidth, maxWidth);

        public override string dayName(int day, int minWidth, int maxWidth) => fit(DAYS[day - 1], minWidth, maxWidth);

        /// <summary>Cuts a name down to maxWidth (but never below three letters) and pads it with spaces to minWidth.</summary>
        private static string fit(string name, int minWidth, int maxWidth)
        {
            if (name.Length > maxWidth)
            {
                // Never cut below three letters, so maxWidth 2 still gives "Jan" and the result
                // can then exceed maxWidth.
                name = name.Substring(0, Math.Max(maxWidth, 3));
            }
            // Padding adds spaces on the right: minWidth 5 turns "May" into "May  ".
            return name.PadRight(minWidth);
        }
    }
}
