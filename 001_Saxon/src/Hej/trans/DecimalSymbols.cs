namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The symbols of a decimal format, as used by format-number: each single-character symbol is held
    /// as a code point; infinity and NaN are strings. A new instance holds the default format.
    /// </summary>
    public class DecimalSymbols
    {
        public static readonly string[] propertyNames = {
            "decimal-separator", "grouping-separator", "infinity", "minus-sign", "NaN", "percent", "per-mille", "zero-digit", "digit",
            "pattern-separator", "exponent-separator"
        };

        /// <summary>False if the property takes a single character and the value is not one.</summary>
        public static bool isValidSymbol(string name, string value) =>
            name == "infinity" || name == "NaN" || value.Length == 1 || value.Length == 2 && char.IsSurrogatePair(value, 0);

        private int decimalSeparator = '.';
        private int groupingSeparator = ',';
        private int digit = '#';
        private int minusSign = '-';
        private int percent = '%';
        private int perMill = 0x2030;
        private int zeroDigit = '0';
        private int exponentSeparator = 'e';
        private int patternSeparator = ';';
        private string infinity = "Infinity";
        private string nan = "NaN";
        private Dictionary<string, int> precedences;

        public int getDecimalSeparator() => decimalSeparator;
        public int getGroupingSeparator() => groupingSeparator;
        public int getDigit() => digit;
        public int getMinusSign() => minusSign;
        public int getPercent() => percent;
        public int getPerMill() => perMill;
        public int getZeroDigit() => zeroDigit;
        public int getExponentSeparator() => exponentSeparator;
        public int getPatternSeparator() => patternSeparator;
        public string getInfinity() => infinity;
        public string getNaN() => nan;

        private static readonly string[] symbolNames = { "decimal-separator", "grouping-separator", "digit", "minus-sign", "percent",
            "per-mille", "zero-digit", "exponent-separator", "pattern-separator", "infinity", "NaN" };

        /// <summary>Export as a decimalFormat element (named, unless it is the default one) with each property as an attribute.</summary>
        public void export(om.StructuredQName name, trace.ExpressionPresenter presenter)
        {
            presenter.startElement("decimalFormat");
            presenter.emitAttribute("name", name);
            foreach (string symbol in symbolNames)
            {
                presenter.emitAttribute(symbol, getSymbol(symbol));
            }
            presenter.endElement();
        }

        /// <summary>The value of a property, by the name of its xsl:decimal-format attribute.</summary>
        public string getSymbol(string name) => name switch
        {
            "infinity" => infinity,
            "NaN" => nan,
            _ => char.ConvertFromUtf32(name switch
            {
                "decimal-separator" => decimalSeparator, "grouping-separator" => groupingSeparator, "digit" => digit,
                "minus-sign" => minusSign, "percent" => percent, "per-mille" => perMill, "zero-digit" => zeroDigit,
                "exponent-separator" => exponentSeparator, _ => patternSeparator
            })
        };

        /// <summary>
        /// Set a property from an attribute of an xsl:decimal-format of the given import precedence: one of lower
        /// precedence than the value already set is ignored, one of equal precedence with another value is XTSE1290.
        /// </summary>
        public void setSymbol(string name, string value, int precedence)
        {
            precedences ??= new Dictionary<string, int>();
            if (precedences.TryGetValue(name, out int p))
            {
                if (p > precedence || p == precedence && getSymbol(name) == value)
                {
                    return;
                }
                if (p == precedence)
                {
                    throw new XPathException("Conflicting values for the " + name + " property of a decimal format", "XTSE1290");
                }
            }
            precedences[name] = precedence;
            int c = char.ConvertToUtf32(value, 0);
            switch (name)
            {
                case "decimal-separator": decimalSeparator = c; break;
                case "grouping-separator": groupingSeparator = c; break;
                case "digit": digit = c; break;
                case "minus-sign": minusSign = c; break;
                case "percent": percent = c; break;
                case "per-mille": perMill = c; break;
                case "exponent-separator": exponentSeparator = c; break;
                case "pattern-separator": patternSeparator = c; break;
                case "infinity": infinity = value; break;
                case "NaN": nan = value; break;
                case "zero-digit":
                    if (CharUnicodeInfo.GetDecimalDigitValue(value, 0) != 0)
                    {
                        throw new XPathException("The zero-digit of a decimal format must be a digit with the value zero", "XTSE1295");
                    }
                    zeroDigit = c;
                    break;
            }
        }

        /// <summary>XTSE1300 unless the separators, percent, per-mille, digit and the ten digits are all different characters.</summary>
        public void checkConsistency(string name)
        {
            HashSet<int> seen = new HashSet<int>();
            foreach (int c in new[] { decimalSeparator, groupingSeparator, percent, perMill, digit, patternSeparator, exponentSeparator })
            {
                if (!seen.Add(c) || c >= zeroDigit && c <= zeroDigit + 9)
                {
                    throw new XPathException("The symbols of the decimal format " + name + " are not distinct", "XTSE1300");
                }
            }
        }
    }
}
