using Saxon.Hej.z;
using Saxon.Ejava.lang;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Singulink.Numerics;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.functions;

namespace Saxon.Impl.Overrides
{
    public class FormatNumberSubPicture : Saxon.Hej.functions.FormatNumber.SubPicture
    {
        public FormatNumberSubPicture(UnicodeString pic, DecimalSymbols dfs) : base(pic, dfs)
        {
            
        }
        /// <summary>
        /// Formats one decimal into fsb: optional exponent scaling, rounding to the maximum
        /// fraction digits, then padding and trimming the fraction and integer parts to the
        /// picture's minimum and maximum sizes.
        /// </summary>
        protected override void formatDecimal(BigDecimal dval, StringBuilder fsb)
        {
            int expon = 0;

            if (minExponentSize != 0)
            {
                // adjust the exponent so that once we've done scaling, the exponent part
                // will have the desired characteristics, for example so that there is
                // room for the required number of integer digits

                if (dval.IsZero)
                {
                    expon = 0;
                }
                else
                {
                    if (dval.DecimalPlaces > 0)
                    {
                        // For a value with a fractional part this is the count of integer digits
                        // less the scaling factor; for example 123.45 has precision 5 and 2
                        // decimal places, so with scaling factor 1 the exponent is 2 and the
                        // mantissa becomes 1.2345.
                        expon = dval.Precision - dval.DecimalPlaces - scalingFactor;
                    }
                    else
                    {
                        // With no decimal places the digit count is taken from the string form, so
                        // a minus sign counts as one more digit.
                        expon = dval.ToString().Length - scalingFactor;
                    }
                }
                // Scaling by 10 to the power of minus expon keeps the value unchanged once the
                // exponent is appended as "e" plus expon.
                dval = dval * BigDecimal.Pow10(-expon);

            }

            // Before Saxon 9.6/9.5.1.4 some of this logic was rather inefficient, in that it kept allocating and recopying
            // BigInteger and int[] structures as lengths changed. Now we use a StringBuilder all the way, hoping to reduce
            // the effort involved.

            if (dval.DecimalPlaces > maxFractionPartSize)
            {
                // If there are too many decimal places in the supplied number, rounding is needed.
                dval = BigDecimal.Round(dval, maxFractionPartSize, RoundingMode.MidpointToEven);
            }

            // The digits are appended to whatever fsb already holds; the index lookups below
            // assume fsb starts empty.
            BigDecimalValue.decimalToString(dval, fsb);

            // code below duplicates what was in getDecimalStringContent
            int dp = dval.DecimalPlaces;
            // Pads the fraction up to the minimum width, adding the point first when the value has
            // no fraction at all.
            if (dp < minFractionPartSize)
            {
                if (dp == 0)
                {
                    fsb.append('.');
                }

                // pad with '0' up to minimum fraction digits
                StringTool.appendRepeated(fsb, '0', minFractionPartSize - dp);
            }

            // trim ending 0's down to min fraction size if required
            int decimalPos = fsb.indexOf(".");
            int decimalLength;
            if (decimalPos >= 0)
            {
                // The number of fraction digits beyond the minimum; only trailing zeros within
                // this excess are removed.
                int trim = fsb.length() - (decimalPos + 1) - minFractionPartSize;
                for (; trim > 0; trim--)
                {
                    if (fsb.charAt(fsb.length() - 1) != '0')
                    {
                        break;
                    }
                    fsb.setLength(fsb.length() - 1);
                }
                decimalLength = decimalPos;
                // A bare trailing point is left when every fraction digit was trimmed: it takes
                // one zero if a fraction is required, otherwise it is dropped.
                if (fsb.charAt(fsb.length() - 1) == '.')
                {
                    if (minFractionPartSize > 0)
                    {
                        fsb.append('0');
                    }
                    else
                    {
                        fsb.setLength(fsb.length() - 1);
                    }
                }
            }
            else
            {
                // With no point present, the whole string is the integer part.
                decimalLength = fsb.length();
                if (minFractionPartSize > 0)
                {
                    fsb.append('.');
                    for (int i = 0; i < minFractionPartSize; i++)
                    {
                        fsb.append('0');
                    }
                }
            }

            // remove unneeded leading 0 if any, and add 0's
            // if remainder length less than minimum integer digits
            if (minWholePartSize == 0 && decimalLength == 1 && fsb.charAt(0) == '0')
            {
                // A lone "0" integer part is dropped when no integer digits are required, so 0.5
                // is written as ".5".
                fsb.deleteCharAt(0);
            }
            else if (minWholePartSize > decimalLength)
            {
                // Left-pads the integer part with zeros to the minimum whole-part width.
                StringTool.prependRepeated(fsb, '0', minWholePartSize - decimalLength);
            }

            if (minExponentSize != 0)
            {
                fsb.append('e');
                IntegerValue ival = (IntegerValue)IntegerValue.fromDouble(expon);
                string exponent = ival.getUnicodeStringValue().ToString();
                // The sign is written before the zero padding so that -5 with minimum width 2
                // becomes "e-05" rather than "e0-5".
                if (exponent[0] == '-')
                {
                    fsb.append('-');
                    exponent = exponent.Substring(1);
                }
                int i = exponent.Length;
                if (i < minExponentSize)
                {

                    for (int j = minExponentSize - i, k = 0; k < j; k++)
                    {
                        fsb.append('0');
                    }
                }
                fsb.append(exponent);
            }
        }
    }
}
