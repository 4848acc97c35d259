namespace Saxon.Hej.expr.number
{
    using System.Globalization;
    using Saxon.Hej.lib;
    using Saxon.Hej.str;

    /// <summary>
    /// The language-independent numbering sequences: decimal digits in any Unicode digit family,
    /// alphabetic sequences, roman numerals, and words through the language-specific members.
    /// </summary>
    public abstract class AbstractNumberer : Numberer
    {
        public const int UPPER_CASE = 0;
        public const int LOWER_CASE = 1;
        public const int TITLE_CASE = 2;

        private static readonly string[] ROMAN_THOUSANDS = { "", "m", "mm", "mmm", "mmmm" };
        private static readonly string[] ROMAN_HUNDREDS = { "", "c", "cc", "ccc", "cd", "d", "dc", "dcc", "dccc", "cm" };
        private static readonly string[] ROMAN_TENS = { "", "x", "xx", "xxx", "xl", "l", "lx", "lxx", "lxxx", "xc" };
        private static readonly string[] ROMAN_UNITS = { "", "i", "ii", "iii", "iv", "v", "vi", "vii", "viii", "ix" };

        public virtual string format(long number, UnicodeString picture, int groupSize, string groupSeparator, string letterValue, string ordinal)
        {
            if (number < 0 || picture == null || picture.isEmpty())
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            bool ordinalWanted = !string.IsNullOrEmpty(ordinal);
            int first = picture.codePointAt(0);
            if (picture.length() == 1 && (first == 'a' || first == 'A' || (first == 'i' || first == 'I') && letterValue == "alphabetic"))
            {
                if (number > 0)
                {
                    string s = alphabetic(number);
                    return char.IsUpper((char)first) ? s.ToUpperInvariant() : s;
                }
            }
            else if (picture.length() == 1 && (first == 'i' || first == 'I'))
            {
                if (number > 0 && number < 5000)
                {
                    string s = toRoman(number);
                    return first == 'I' ? s.ToUpperInvariant() : s;
                }
            }
            else if (first == 'w' || first == 'W')
            {
                string p = picture.ToString();
                int wc = p == "W" ? UPPER_CASE : p == "Ww" ? TITLE_CASE : p == "w" ? LOWER_CASE : -1;
                if (wc >= 0)
                {
                    return ordinalWanted ? toOrdinalWords(ordinal, number, wc) : toWords("", number, wc);
                }
            }
            int zero = zeroDigit(picture);
            string digits = formatDigits(number, zero < 0 ? '0' : zero, zero < 0 ? 1 : (int)picture.length(), groupSize, groupSeparator);
            return ordinalWanted ? digits + ordinalSuffix(ordinal, number) : digits;
        }

        /// <summary>The zero digit of the family to which every character of the picture belongs, or -1.</summary>
        private static int zeroDigit(UnicodeString picture)
        {
            int zero = -1;
            for (long i = 0; i < picture.length(); i++)
            {
                int cp = picture.codePointAt(i);
                int value = CharUnicodeInfo.GetDecimalDigitValue(char.ConvertFromUtf32(cp), 0);
                if (value < 0 || zero >= 0 && cp - value != zero)
                {
                    return -1;
                }
                zero = cp - value;
            }
            return zero;
        }

        private static string formatDigits(long number, int zero, int minWidth, int groupSize, string groupSeparator)
        {
            string ascii = number.ToString(CultureInfo.InvariantCulture).PadLeft(minWidth, '0');
            bool grouping = groupSize > 0 && !string.IsNullOrEmpty(groupSeparator);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < ascii.Length; i++)
            {
                if (grouping && i > 0 && (ascii.Length - i) % groupSize == 0)
                {
                    sb.Append(groupSeparator);
                }
                sb.Append(char.ConvertFromUtf32(zero + (ascii[i] - '0')));
            }
            return sb.ToString();
        }

        /// <summary>The lower-case alphabetic sequence a, b, ... z, aa, ab, ... for a positive number.</summary>
        private static string alphabetic(long number)
        {
            string s = "";
            while (number > 0)
            {
                number--;
                s = (char)('a' + number % 26) + s;
                number /= 26;
            }
            return s;
        }

        /// <summary>The lower-case roman numeral for a number from 1 to 4999.</summary>
        public static string toRoman(long n)
        {
            return ROMAN_THOUSANDS[n / 1000] + ROMAN_HUNDREDS[n / 100 % 10] + ROMAN_TENS[n / 10 % 10] + ROMAN_UNITS[n % 10];
        }

        /// <summary>The suffix written after the digits of an ordinal number; none by default.</summary>
        protected virtual string ordinalSuffix(string ordinalParam, long number) => "";

        /// <summary>The number in words, in the given case (UPPER_CASE, LOWER_CASE or TITLE_CASE).</summary>
        public string toWords(string cardinal, long number, int wordCase)
        {
            string s = toWords(cardinal, number);
            return wordCase == UPPER_CASE ? s.ToUpperInvariant() : wordCase == LOWER_CASE ? s.ToLowerInvariant() : toTitleCase(s);
        }

        /// <summary>The number in words, using the named cardinal style if the language has one.</summary>
        public abstract string toWords(string cardinal, long number);

        /// <summary>The ordinal number in words, in the given case.</summary>
        public abstract string toOrdinalWords(string ordinalParam, long number, int wordCase);

        /// <summary>Upper-cases the first letter of each word (after a space or hyphen) and lower-cases the rest.</summary>
        public virtual string toTitleCase(string s)
        {
            char[] chars = s.ToLowerInvariant().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (i == 0 || chars[i - 1] == ' ' || chars[i - 1] == '-')
                {
                    chars[i] = char.ToUpperInvariant(chars[i]);
                }
            }
            return new string(chars);
        }

        public abstract string monthName(int month, int minWidth, int maxWidth);

        public abstract string dayName(int day, int minWidth, int maxWidth);

        public virtual CultureInfo defaultedLocale() => null;
    }
}
