namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Numerics;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.number;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:format-integer($value, $picture, $language?): an integer formatted by a primary format token
    /// (a decimal digit pattern with optional grouping, or a numbering sequence such as A, a, I, i, W, w, Ww)
    /// and an optional format modifier after the last ';' (c or o for cardinal or ordinal, a or t).
    /// </summary>
    public class FormatInteger : SystemFunction
    {
        /// <summary>
        /// The modifier is an optional c or o (an o may carry a parenthesized string), then an
        /// optional a or t. The empty modifier also matches.
        /// </summary>
        private static readonly Regex MODIFIER = new Regex(@"^([co](\(.+\))?)?[at]?$", RegexOptions.Singleline);

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item lang = arguments.Length > 2 ? arguments[2].head() : null;
            return new StringValue(format((IntegerValue)arguments[0].head(), arguments[1].head().getStringValue(),
                makeNumberer(context.getConfiguration(), lang?.getStringValue())));
        }

        /// <summary>The numberer for a language (the configuration's default language if null).</summary>
        internal static Numberer makeNumberer(Configuration config, string language)
        {
            LocalizerFactory factory = config.getLocalizerFactory();
            return factory == null ? new Numberer_en() : factory.getNumberer(language, null);
        }

        /// <summary>The formatted value; the zero-length string for null.</summary>
        /// <exception cref="XPathException">FODF1310 for an invalid picture</exception>
        public static string format(IntegerValue value, string picture, Numberer numberer)
        {
            // Only the last ';' starts the modifier, so a ';' inside the primary token stays
            // there: "#;##;o" splits into "#;##" and "o".
            int semi = picture.LastIndexOf(';');
            string primary = semi < 0 ? picture : picture.Substring(0, semi);
            string modifier = semi < 0 ? "" : picture.Substring(semi + 1);
            if (primary.Length == 0 || !MODIFIER.IsMatch(modifier))
            {
                // The picture is checked before the null test, so an invalid picture raises
                // FODF1310 even when the value is empty.
                throw bad(picture, primary.Length == 0 ? "the primary format token is empty" : "invalid format modifier");
            }
            if (value == null)
            {
                return "";
            }
            // "o(-er)" gives "-er", the text up to the first ')'. A bare "o" gives "yes", and any
            // other modifier gives "", meaning cardinal.
            string ordinal = modifier.StartsWith("o") ? (modifier.Length > 2 && modifier[1] == '(' ? modifier.Substring(2, modifier.IndexOf(')') - 2) : "yes") : "";
            string letterValue = modifier.EndsWith("a") ? "alphabetic" : modifier.EndsWith("t") ? "traditional" : "";
            // The sign is kept apart, so both the digit layout and the numberer see only the
            // non-negative magnitude.
            BigInteger abs = BigInteger.Abs(value.asBigInteger());
            string sign = value.signum() < 0 ? "-" : "";
            bool hasDigit = false;
            for (int i = 0; i < primary.Length; i++)
            {
                // One decimal digit anywhere in the primary token makes it a decimal digit pattern
                // rather than a numbering sequence.
                hasDigit |= CharUnicodeInfo.GetUnicodeCategory(primary, i) == UnicodeCategory.DecimalDigitNumber;
            }
            if (hasDigit)
            {
                string digits = formatDigits(abs, primary, picture);
                if (ordinal.Length > 0)
                {
                    // Only the last 18 digits are passed to the numberer, because they always fit
                    // in a long. The numberer's output for them is cut after as many characters as
                    // those digits have, leaving the suffix alone. If it writes "21st", "st" is
                    // appended.
                    long last = (long)(abs % 1000000000000000000);
                    digits += numberer.format(last, StringView.of("1"), 0, null, "", ordinal).Substring(last.ToString(CultureInfo.InvariantCulture).Length);
                }
                return sign + digits;
            }
            // Magnitudes beyond the long range cannot reach the numberer, so they are written as
            // plain ASCII digits whatever the token asks for.
            if (abs > long.MaxValue)
            {
                return sign + abs.ToString(CultureInfo.InvariantCulture);
            }
            return sign + numberer.format((long)abs, StringView.of(primary), 0, null, letterValue, ordinal);
        }

        /// <summary>The digits of n laid out by a decimal digit pattern: digit family, minimum width, grouping separators.</summary>
        private static string formatDigits(BigInteger n, string token, string picture)
        {
            // zero is the code point of the family's zero, and -1 until the first digit.
            // digitSigns counts both digits and '#'.
            int zero = -1, mandatory = 0, digitSigns = 0;
            List<int> positions = new List<int>();
            List<string> separators = new List<string>();
            // This starts true so that a separator at the very start is rejected.
            bool lastWasSeparator = true;
            // The index steps over surrogate pairs, so a supplementary-plane digit is read as one
            // code point.
            for (int i = 0; i < token.Length; i += char.IsSurrogatePair(token, i) ? 2 : 1)
            {
                UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(token, i);
                if (cat == UnicodeCategory.DecimalDigitNumber)
                {
                    int cp = char.ConvertToUtf32(token, i);
                    // z is the zero of the digit's family: '7' (U+0037) has value 7, giving
                    // U+0030. All digits must agree on z.
                    int z = cp - CharUnicodeInfo.GetDecimalDigitValue(token, i);
                    if (zero >= 0 && z != zero)
                    {
                        throw bad(picture, "digits from different digit families");
                    }
                    zero = z;
                    mandatory++;
                }
                else if (token[i] == '#')
                {
                    // Every '#' must come before every mandatory digit, as in "##0".
                    if (mandatory > 0)
                    {
                        throw bad(picture, "'#' after a digit");
                    }
                }
                else if (char.IsLetterOrDigit(token, i) || cat == UnicodeCategory.LetterNumber || cat == UnicodeCategory.OtherNumber)
                {
                    throw bad(picture, "a letter in a decimal digit pattern");
                }
                else
                {
                    if (lastWasSeparator)
                    {
                        throw bad(picture, "a grouping separator at the start or next to another");
                    }
                    // Positions are counted from the left here and converted to counts from the
                    // right after the loop.
                    positions.Add(digitSigns);
                    separators.Add(char.ConvertFromUtf32(char.ConvertToUtf32(token, i)));
                    lastWasSeparator = true;
                    continue;
                }
                digitSigns++;
                lastWasSeparator = false;
            }
            if (lastWasSeparator)
            {
                throw bad(picture, "a grouping separator at the end");
            }
            for (int i = 0; i < positions.Count; i++)
            {
                // For "#,##0", digitSigns is 4 and the separator follows 1 sign, so it becomes 3
                // digits from the right.
                positions[i] = digitSigns - positions[i];
            }
            positions.Reverse();
            separators.Reverse();
            // Grouping is regular when one separator recurs at multiples of the first position. It
            // then repeats leftward beyond the pattern: "#,###" formats 1234567 as "1,234,567".
            bool regular = positions.Count > 0;
            for (int i = 0; i < positions.Count; i++)
            {
                regular &= separators[i] == separators[0] && positions[i] == (i + 1) * positions[0];
            }
            // The number is padded to the count of mandatory digits: "0000" with 12 gives "0012".
            string ascii = n.ToString(CultureInfo.InvariantCulture).PadLeft(mandatory, '0');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ascii.Length; i++)
            {
                int right = ascii.Length - i;
                // right is the count of digits from this one to the end. A separator goes before
                // the digit whose right-count matches a grouping position.
                if (i > 0 && (regular ? right % positions[0] == 0 : positions.Contains(right)))
                {
                    sb.Append(separators[regular ? 0 : positions.IndexOf(right)]);
                }
                // Each ASCII digit is shifted into the picture's digit family.
                sb.Append(char.ConvertFromUtf32(zero + ascii[i] - '0'));
            }
            return sb.ToString();
        }

        private static XPathException bad(string picture, string reason)
        {
            return new XPathException("Invalid picture string '" + picture + "' for format-integer: " + reason, "FODF1310");
        }
    }
}
