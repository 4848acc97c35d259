namespace Saxon.Hej.type
{
    using System.Globalization;
    using Saxon.Ejava.lang;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Converts strings to xs:double under the XSD 1.0 lexical rules: optional sign, digits with an
    /// optional decimal point, optional exponent; or "INF", "-INF", "NaN". Surrounding whitespace is
    /// ignored.
    /// </summary>
    public class StringToDouble : StringConverter
    {
        /// <summary>
        /// The only instance; callers reach it through getInstance().
        /// </summary>
        private static readonly StringToDouble instance = new StringToDouble();

        /// <summary>
        /// Protected so a subclass can override signedPositiveInfinity; everyone else uses
        /// getInstance().
        /// </summary>
        protected StringToDouble() { }

        public static StringToDouble getInstance() => instance;

        /// <summary>Parse a string as a double; throws NumberFormatException if it is not in the lexical space.</summary>
        public virtual double stringToNumber(UnicodeString s)
        {
            // Trim first so that padded forms such as " INF " still hit the special cases below.
            string str = Whitespace.trim(s).ToString();
            switch (str)
            {
                case "INF":
                    return double.PositiveInfinity;
                case "-INF":
                    return double.NegativeInfinity;
                case "NaN":
                    return double.NaN;
                // "+INF" goes to a virtual hook: this class rejects it, and a subclass may accept
                // it.
                case "+INF":
                    return signedPositiveInfinity();
            }
            // Only strings that pass the XSD grammar check reach double.Parse, so forms it would
            // otherwise accept, such as "Infinity", are rejected.
            if (!isValidLexical(str))
            {
                throw new NumberFormatException("Invalid number " + str);
            }
            return double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>"+INF" is not allowed in XSD 1.0.</summary>
        protected virtual double signedPositiveInfinity()
        {
            throw new NumberFormatException("the value +INF is not allowed");
        }

        /// <summary>
        /// Hand-written grammar check. For example, "5.", ".5", "-1.5E+3" and "1e0" pass, while "",
        /// ".", "+", "1e" and "1.5x" fail.
        /// </summary>
        private static bool isValidLexical(string s)
        {
            int i = 0, n = s.Length;
            if (i < n && (s[i] == '+' || s[i] == '-'))
            {
                i++;
            }
            // Counts digits on both sides of the point, so "5." and ".5" pass but a lone "." does
            // not.
            int digits = 0;
            while (i < n && s[i] >= '0' && s[i] <= '9')
            {
                i++;
                digits++;
            }
            if (i < n && s[i] == '.')
            {
                i++;
                while (i < n && s[i] >= '0' && s[i] <= '9')
                {
                    i++;
                    digits++;
                }
            }
            if (digits == 0)
            {
                return false;
            }
            if (i < n && (s[i] == 'e' || s[i] == 'E'))
            {
                i++;
                if (i < n && (s[i] == '+' || s[i] == '-'))
                {
                    i++;
                }
                int expDigits = 0;
                while (i < n && s[i] >= '0' && s[i] <= '9')
                {
                    i++;
                    expDigits++;
                }
                if (expDigits == 0)
                {
                    return false;
                }
            }
            // Any character left over after the exponent makes the whole string invalid.
            return i == n;
        }

        /// <summary>
        /// Reports bad input as a ValidationFailure result instead of throwing.
        /// </summary>
        public override ConversionResult convertString(UnicodeString input)
        {
            try
            {
                return new DoubleValue(stringToNumber(input));
            }
            catch (NumberFormatException e)
            {
                return new ValidationFailure("Cannot convert string to double: " + e.Message);
            }
        }
    }
}
