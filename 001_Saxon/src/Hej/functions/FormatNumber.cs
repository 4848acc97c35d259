namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Saxon.Impl.Overrides;
    using Singulink.Numerics;
    using JStringBuilder = Saxon.Ejava.lang.StringBuilder;

    /// <summary>The format-number function: formats a number as a string under a picture and a decimal format.</summary>
    public class FormatNumber : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NumericValue number = (NumericValue)arguments[0].head();
            UnicodeString picture = arguments[1].head().getUnicodeStringValue();
            return StringValue.makeStringValue(formatNumber(number, picture, getDecimalSymbols(arguments.Length > 2 ? arguments[2].head() : null)));
        }

        /// <summary>The decimal format of the package or query with the given lexical QName or EQName, or the default one for null; FODF1280 if unknown.</summary>
        private DecimalSymbols getDecimalSymbols(Item name)
        {
            // With no static context, package data or manager, dfm is null, and the default
            // symbols are used below.
            DecimalFormatManager dfm = getRetainedStaticContext()?.getPackageData()?.getDecimalFormatManager();
            if (name == null)
            {
                return dfm?.getDefaultDecimalFormat() ?? new DecimalSymbols();
            }
            try
            {
                return dfm?.getNamedDecimalFormat(StructuredQName.fromLexicalQName(name.getStringValue(), false, 1, getRetainedStaticContext()))
                    ?? throw new XPathException("Unknown decimal format " + Err.wrap(name.getStringValue()), "FODF1280");
            }
            catch (XPathException e)
            {
                // Any failure to parse or find the name is reported as FODF1280, keeping the
                // message.
                throw new XPathException(e.Message, "FODF1280");
            }
        }

        /// <summary>Formats a number (null for the empty sequence, which formats as NaN) under a picture string.</summary>
        public static UnicodeString formatNumber(NumericValue number, UnicodeString picture, DecimalSymbols dfs)
        {
            // Sub-pictures are parsed before the NaN test, so an invalid picture fails even for
            // NaN or the empty sequence.
            SubPicture[] pics = getSubPictures(picture, dfs);
            if (number == null || number.isNaN())
            {
                return StringView.of(dfs.getNaN());
            }
            // double.IsNegative also catches negative zero, whose signum is 0, so -0.0e0 takes the
            // negative sub-picture or the minus sign.
            bool negative = number.signum() < 0 || double.IsNegative(number.getDoubleValue());
            // A second sub-picture supplies its own prefix and suffix for negatives, and no minus
            // sign is added. With only one, the minus sign goes before the prefix.
            SubPicture pic = negative && pics.Length > 1 ? pics[1] : pics[0];
            UnicodeBuilder result = new UnicodeBuilder();
            if (negative && pics.Length == 1)
            {
                result.append(dfs.getMinusSign());
            }
            pic.format(number, dfs, result);
            return result.toUnicodeString();
        }

        /// <summary>Splits the picture at the pattern separator into one or two sub-pictures (FODF1310 if more).</summary>
        public static SubPicture[] getSubPictures(UnicodeString picture, DecimalSymbols dfs)
        {
            long sep = picture.indexOf(dfs.getPatternSeparator(), 0);
            if (sep < 0)
            {
                return new SubPicture[] { new FormatNumberSubPicture(picture, dfs) };
            }
            // A second search from just after the first separator finds any further separator.
            if (picture.indexOf(dfs.getPatternSeparator(), sep + 1) >= 0)
            {
                throw new XPathException("format-number picture contains more than one pattern separator", "FODF1310");
            }
            return new SubPicture[] {
                new FormatNumberSubPicture(picture.substring(0, sep), dfs),
                new FormatNumberSubPicture(picture.substring(sep + 1), dfs)
            };
        }

        /// <summary>
        /// One sub-picture of a format-number picture, parsed into prefix, suffix, digit counts and
        /// grouping positions. Subclasses write the digits of a decimal value in formatDecimal.
        /// </summary>
        public abstract class SubPicture
        {
            protected int minWholePartSize;
            protected int maxFractionPartSize;
            protected int minFractionPartSize;
            protected int minExponentSize;
            protected int scalingFactor;
            protected bool isPercent;
            protected bool isPerMille;
            private readonly int[] prefix;
            private readonly int[] suffix;
            private readonly List<int> wholePartGroupingPositions = new List<int>();
            private readonly List<int> fractionalPartGroupingPositions = new List<int>();
            private readonly bool regular;

            protected SubPicture(UnicodeString pic, DecimalSymbols dfs)
            {
                int[] cp = new int[pic.length()];
                for (int i = 0; i < cp.Length; i++)
                {
                    cp[i] = pic.codePointAt(i);
                }
                int zero = dfs.getZeroDigit();
                // The digits are the ten code points starting at the zero digit.
                bool isDigit(int c) => c >= zero && c <= zero + 9;
                // Active characters are digits, the optional-digit sign and both separators.
                // Everything before the first or after the last one is prefix or suffix.
                bool isActive(int c) => isDigit(c) || c == dfs.getDigit() || c == dfs.getDecimalSeparator() || c == dfs.getGroupingSeparator();
                int first = -1, last = -1;
                for (int i = 0; i < cp.Length; i++)
                {
                    if (isActive(cp[i]))
                    {
                        if (first < 0)
                        {
                            first = i;
                        }
                        last = i;
                    }
                    else if (cp[i] == dfs.getPercent() || cp[i] == dfs.getPerMill())
                    {
                        // One percent or per-mille sign is allowed in the whole sub-picture,
                        // counting prefix and suffix together.
                        if (isPercent || isPerMille)
                        {
                            throw bad("more than one percent or per-mille sign");
                        }
                        isPercent = cp[i] == dfs.getPercent();
                        isPerMille = !isPercent;
                    }
                }
                if (first < 0)
                {
                    throw bad("no digit or decimal separator");
                }
                int mantissaEnd = last;
                for (int i = first + 1; i < last; i++)
                {
                    if (!isActive(cp[i]))
                    {
                        // The exponent separator is accepted between active characters only when a
                        // digit follows it. i is below last, so cp[i + 1] exists.
                        if (cp[i] != dfs.getExponentSeparator() || !isDigit(cp[i + 1]))
                        {
                            throw bad("a passive character between active characters");
                        }
                        // The mantissa ends just before the exponent separator, and everything
                        // after it up to last must be digits.
                        mantissaEnd = i - 1;
                        for (int j = i + 1; j <= last; j++)
                        {
                            if (!isDigit(cp[j]))
                            {
                                throw bad("an exponent part that is not all digits");
                            }
                            minExponentSize++;
                        }
                        break;
                    }
                }
                if (minExponentSize > 0 && (isPercent || isPerMille))
                {
                    throw bad("both an exponent and a percent or per-mille sign");
                }
                prefix = cp[..first];
                suffix = cp[(last + 1)..];
                int point = -1;
                for (int i = first; i <= mantissaEnd; i++)
                {
                    if (cp[i] == dfs.getDecimalSeparator())
                    {
                        if (point >= 0)
                        {
                            throw bad("more than one decimal separator");
                        }
                        point = i;
                    }
                    else if (cp[i] == dfs.getGroupingSeparator() && (i < mantissaEnd && (cp[i + 1] == dfs.getGroupingSeparator() || cp[i + 1] == dfs.getDecimalSeparator()) ||
                             i > first && cp[i - 1] == dfs.getDecimalSeparator()))
                    {
                        throw bad("a grouping separator next to another or to the decimal separator");
                    }
                }
                int wholeEnd = point < 0 ? mantissaEnd : point - 1;
                // With a decimal separator, a trailing grouping separator is already caught by the
                // adjacency check above.
                if (point < 0 && cp[wholeEnd] == dfs.getGroupingSeparator())
                {
                    throw bad("a grouping separator at the end of the integer part");
                }
                int count = 0;
                bool optionalSeen = false;
                // The scan runs right to left, so each grouping position is the number of digit
                // signs between it and the decimal point. "#,##0.00" gives position 3.
                for (int i = wholeEnd; i >= first; i--)
                {
                    if (cp[i] == dfs.getGroupingSeparator())
                    {
                        wholePartGroupingPositions.Add(count);
                        continue;
                    }
                    count++;
                    if (!isDigit(cp[i]))
                    {
                        optionalSeen = true;
                    }
                    else if (optionalSeen)
                    {
                        // Mandatory digits must be rightmost in the integer part, so "0#" is
                        // rejected.
                        throw bad("an optional digit after a mandatory digit in the integer part");
                    }
                    else
                    {
                        minWholePartSize++;
                    }
                }
                int wholeDigits = count;
                count = 0;
                optionalSeen = false;
                for (int i = point + 1; point >= 0 && i <= mantissaEnd; i++)
                {
                    if (cp[i] == dfs.getGroupingSeparator())
                    {
                        fractionalPartGroupingPositions.Add(count);
                        continue;
                    }
                    count++;
                    maxFractionPartSize++;
                    if (isDigit(cp[i]))
                    {
                        minFractionPartSize++;
                        if (optionalSeen)
                        {
                            // Mandatory digits must come first in the fractional part, so ".#0" is
                            // rejected.
                            throw bad("a mandatory digit after an optional digit in the fractional part");
                        }
                    }
                    else
                    {
                        optionalSeen = true;
                    }
                }
                if (wholeDigits + maxFractionPartSize == 0)
                {
                    throw bad("no digit or optional digit in the mantissa");
                }
                // The scaling factor is the count of mandatory integer digits, taken before the
                // adjustments below raise the minimum.
                scalingFactor = minWholePartSize;
                // A picture such as "#" with no decimal separator still writes one integer digit,
                // so zero formats as "0".
                if (minWholePartSize == 0 && point < 0 && minFractionPartSize == 0)
                {
                    minWholePartSize = 1;
                }
                // "#." has no digit in either part. Without an exponent it gets one integer digit;
                // with one, it gets one fraction digit instead.
                if (minWholePartSize == 0 && maxFractionPartSize == 0)
                {
                    if (minExponentSize > 0)
                    {
                        minFractionPartSize = 1;
                        maxFractionPartSize = 1;
                    }
                    else
                    {
                        minWholePartSize = 1;
                    }
                }
                // An exponent picture whose integer part has only optional digits, such as
                // "#.0e9", still gets one integer digit.
                if (minExponentSize > 0 && minWholePartSize == 0 && wholeEnd >= first)
                {
                    minWholePartSize = 1;
                }
                // Regular grouping is tested as in format-integer, but only the positions need
                // comparing, since there is one grouping symbol.
                regular = wholePartGroupingPositions.Count > 0;
                for (int i = 0; i < wholePartGroupingPositions.Count; i++)
                {
                    regular &= wholePartGroupingPositions[i] == (i + 1) * wholePartGroupingPositions[0];
                }
            }

            private static XPathException bad(string reason) =>
                new XPathException("Invalid format-number sub-picture: " + reason, "FODF1310");

            /// <summary>Appends the absolute value of number, formatted by this sub-picture, to result.</summary>
            public void format(NumericValue number, DecimalSymbols dfs, UnicodeBuilder result)
            {
                foreach (int c in prefix)
                {
                    result.append(c);
                }
                // Only double and float values can be infinite; everything else goes through its
                // decimal value.
                if ((number is DoubleValue || number is FloatValue) && double.IsInfinity(number.getDoubleValue()))
                {
                    result.append(dfs.getInfinity());
                }
                else
                {
                    BigDecimal value = number.getDecimalValue();
                    // The sign is dropped here because formatNumber has already chosen a
                    // sub-picture or written the minus sign.
                    value = value.Sign < 0 ? -value : value;
                    // The percent and per-mille scaling happens before the digit counts are
                    // applied.
                    value = isPercent ? value * 100 : isPerMille ? value * 1000 : value;
                    JStringBuilder fsb = new JStringBuilder();
                    formatDecimal(value, fsb);
                    writeDigits(fsb.ToString(), dfs, result);
                }
                foreach (int c in suffix)
                {
                    result.append(c);
                }
            }

            /// <summary>Maps the ASCII digits, point, exponent marker and sign to the decimal format's symbols, inserting grouping separators.</summary>
            private void writeDigits(string s, DecimalSymbols dfs, UnicodeBuilder result)
            {
                // formatDecimal writes ASCII '.' and 'e', which are mapped to the decimal format's
                // symbols here.
                int e = s.IndexOf('e');
                string mantissa = e < 0 ? s : s.Substring(0, e);
                int point = mantissa.IndexOf('.');
                string whole = point < 0 ? mantissa : mantissa.Substring(0, point);
                for (int i = 0; i < whole.Length; i++)
                {
                    int right = whole.Length - i;
                    // Regular grouping repeats leftward for any length. Otherwise, separators
                    // appear only at the listed positions.
                    if (i > 0 && (regular ? right % wholePartGroupingPositions[0] == 0 : wholePartGroupingPositions.Contains(right)))
                    {
                        result.append(dfs.getGroupingSeparator());
                    }
                    result.append(dfs.getZeroDigit() + whole[i] - '0');
                }
                if (point >= 0)
                {
                    result.append(dfs.getDecimalSeparator());
                    for (int i = point + 1; i < mantissa.Length; i++)
                    {
                        // Fraction positions count the digits written after the decimal point, so
                        // i - point - 1 digits precede this one.
                        if (i > point + 1 && fractionalPartGroupingPositions.Contains(i - point - 1))
                        {
                            result.append(dfs.getGroupingSeparator());
                        }
                        result.append(dfs.getZeroDigit() + mantissa[i] - '0');
                    }
                }
                if (e >= 0)
                {
                    result.append(dfs.getExponentSeparator());
                    for (int i = e + 1; i < s.Length; i++)
                    {
                        // A '-' in the exponent becomes the format's minus sign, and the digits
                        // are shifted to its zero digit.
                        result.append(s[i] == '-' ? dfs.getMinusSign() : dfs.getZeroDigit() + s[i] - '0');
                    }
                }
            }

            /// <summary>Writes the digits of a non-negative decimal in ASCII ("123.45", "1.2e3") to fsb, applying the digit counts and exponent.</summary>
            protected abstract void formatDecimal(BigDecimal dval, JStringBuilder fsb);
        }
    }
}
