namespace Saxon.Hej.trans
{
    /// <summary>
    /// The symbols of a decimal format, as used by format-number: each single-character symbol is held
    /// as a code point; infinity and NaN are strings. A new instance holds the default format.
    /// </summary>
    public class DecimalSymbols
    {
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
    }
}
